/// <summary>
/// The kinds of building by their role in the city. The numbers are the server's building type
/// (Building.type holds one; Building.Type names the same numbers the older way).
/// </summary>
public static class BuildingType
{
	public const int TOWN_HALL = 1;
	public const int TRAIN = 2;
	public const int COMMUNITY = 3;
	public const int DRAGON = 4;
	public const int LAB = 5;
	public const int TRAIN_OFFICE = 6;
	public const int HOSPITAL = 7;
	public const int TAVERN = 8;
	public const int WARHALL = 9;
	public const int WALL = 10;
	public const int HERO_BUILDING = 11;
}

/// <summary>
/// Records a hero tier timer: start and completion times, hero type and expected value.
/// </summary>
public class HeroTierTimer
{
    public int startDate;
    public int completionDate;
    public int heroType;
    public int expectedValue;
}

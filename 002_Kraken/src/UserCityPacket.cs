/// <summary>
/// Server reply carrying the city together with the world state it changed.
/// </summary>
public class UserCityPacket
{
  public UserCity           userCity;
  public WorldStatePacket   worldState;
}

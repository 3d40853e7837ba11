/// <summary>
/// Server reply to a PvE action, paired with the updated world state.
/// </summary>
public class SmallPvePacket
{
  public PveInstance      pveInstance;
  public WorldStatePacket worldState;
}

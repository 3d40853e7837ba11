/// <summary>
/// Poll response carrying the current troop healing state.
/// </summary>
public class PollTroopHealingPacket
{
    public TroopHealing troopHealing;
}

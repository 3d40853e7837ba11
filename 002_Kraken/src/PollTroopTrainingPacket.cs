/// <summary>
/// Poll response carrying the current troop training state.
/// </summary>
public class PollTroopTrainingPacket
{
    public TroopTraining troopTraining;
}

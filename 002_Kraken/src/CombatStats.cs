/// <summary>
/// Plain data: a total attack, and a combat instance id with x, y position.
/// </summary>
public class CombatStats
{
    public ulong totalAttack;
}

public class CombatShallow
{
    public int combatInstanceId;
    public int x;
    public int y;
}

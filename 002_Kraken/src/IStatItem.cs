/// <summary>
/// View of one stats display line.
/// </summary>
public interface IStatItem
{
    void Clean();

    void SetupDatum(IStatDatum statDatum);
}

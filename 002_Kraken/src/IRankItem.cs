/// <summary>
/// View of one rank display entry.
/// </summary>
public interface IRankItem
{
    void Clean();

    void SetupDatum(IRankDatum rankDatum);
}

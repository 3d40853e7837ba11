/// <summary>
/// A drop target: which kinds it takes, a hint while a taken kind hovers, and the drop itself.
/// </summary>
public interface IDragonDropAcceptor
{
    bool AcceptsType(string dropType);

    void HintDrop();

    void EndHint();

    void OnDrop(object payload);
}

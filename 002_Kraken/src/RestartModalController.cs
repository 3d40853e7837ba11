/// <summary>
/// A modal whose setup, back and hide overrides all do nothing.
/// </summary>
public class RestartModalController : KrakenModalController
{
    public override void Setup(params object[] args)
    {
    }

    public override void OnBack()
    {
    }

    public override void OnHide()
    {
    }
}

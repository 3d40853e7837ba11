/// <summary>
/// A world object (site, march, wall) that reacts to a tap; true when the tap was used.
/// </summary>
public interface IClickListener
{
    bool OnClick();
}

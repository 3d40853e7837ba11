/// <summary>
/// One entry of a troop row (a troop stack or a hero) shown by TroopRowItemController.
/// </summary>
public abstract class TroopRowItem
{
}

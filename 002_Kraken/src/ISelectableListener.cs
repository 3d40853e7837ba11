using UnityEngine.UI;

/// <summary>
/// Told which selectable (button, toggle...) of its object it governs.
/// </summary>
public interface ISelectableListener
{
    void SetSelectableComponent(Selectable selectableComponent);
}

using UnityEngine;

/// <summary>
/// Something that can be dragged onto a drop target: starting a drag gives the dragged object,
/// which follows the pointer, names its kind and hands over its payload when dropped.
/// </summary>
public interface IDragonDroppable
{
    /// <summary>
    /// Starts a drag from the given world position and pointer position; returns what is dragged.
    /// </summary>
    IDragonDroppable Drag(Vector3 origin, Vector2 pointerPosition);

    void UpdatePosition(Vector2 pointerPosition);

    /// <summary>
    /// The drag ended without a target taking it.
    /// </summary>
    void Release();

    string DropType();

    /// <summary>
    /// The payload given to the target that takes the drop.
    /// </summary>
    object Drop();
}

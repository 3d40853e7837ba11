using UnityEngine;

/// <summary>
/// An object that can be stored in a quad tree by its position on the realm map (tile units).
/// </summary>
public interface IQuadTreeObject
{
	Vector2 GetQuadTreePosition();
}

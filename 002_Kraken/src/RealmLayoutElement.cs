using System;
using UnityEngine;

/// <summary>
/// One prop or decal placed on the realm map: its tile, its place inside the tile, its sprite and
/// biome, and optionally its own rotation and scale (otherwise it faces the camera at full size).
/// The sort order adjustment lifts it above others of its biome.
/// </summary>
[Serializable]
public class RealmLayoutElement
{
	public int x;
	public int y;
	public Vector2 offset;
	public bool decal;

	public Sprite sprite;
	public RealmMapBiome biome;
	public int sortOrderAdjustment;

	[SerializeField] private bool hasRotation;
	public float rotation;
	[SerializeField] private bool hasScale;
	public float scale = 1f;

	public bool HasRotation
	{
		get { return hasRotation; }
	}

	public bool HasScale
	{
		get { return hasScale; }
	}
}

/*
 * Declared inside the UnityEngine.UI namespace, this asset bundles a button's visuals: normal
 * sprite, sprite-swap states, color tints, per-state position offsets, and a material for the
 * unactionable state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityEngine.UI
{
	public class ButtonAsset : ScriptableObject
	{
		public Sprite normalSprite;

		[Space]
		public SpriteState spriteState;

		[Space]
		public ColorBlock colors;

		[Space]
		public Vector2 normalOffset;

		public Vector2 highlightedOffset;

		public Vector2 pressedOffset;

		public Vector2 disabledOffset;

		[Space]
		public Material unactionableMaterial;
	}

}

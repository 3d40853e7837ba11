// Stand-in for Unity's RectMask2D, IClippable and MaskUtilities: masks keep the clippables registered with them; nothing is clipped.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public interface IClippable
	{
		GameObject gameObject { get; }
		RectTransform rectTransform { get; }
		void RecalculateClipping();
		void Cull(Rect clipRect, bool validRect);
		void SetClipRect(Rect value, bool validRect);
	}

	[RequireComponent(typeof(RectTransform))]
	public class RectMask2D : UIBehaviour
	{
		readonly HashSet<IClippable> m_ClipTargets = new HashSet<IClippable>();

		public void AddClippable(IClippable clippable)
		{
			if (clippable != null) m_ClipTargets.Add(clippable);
		}

		public void RemoveClippable(IClippable clippable)
		{
			if (clippable != null) m_ClipTargets.Remove(clippable);
		}
	}

	public static class MaskUtilities
	{
		/// <summary>The nearest active RectMask2D above the clippable (one on the clippable's own object does not clip it).</summary>
		public static RectMask2D GetRectMaskForClippable(IClippable clippable)
		{
			if (clippable == null || clippable.gameObject == null) return null;
			for (Transform t = clippable.gameObject.transform; t != null; t = t.parent)
			{
				if (t.gameObject == clippable.gameObject) continue;
				RectMask2D mask = t.GetComponent<RectMask2D>();
				if (mask != null && mask.IsActive()) return mask;
			}
			return null;
		}
	}
}

// Stand-in for Unity's RectTransform: anchors, pivot and size kept and computed as numbers, nothing is laid out on screen.
using System;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		[NonSerialized] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		[NonSerialized] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		[NonSerialized] Vector2 m_SizeDelta = new Vector2(100f, 100f);
		[NonSerialized] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		internal override void CopyFrom(Transform other)
		{
			base.CopyFrom(other);
			RectTransform r = other as RectTransform;
			if ((object)r == null) return;
			m_AnchorMin = r.m_AnchorMin; m_AnchorMax = r.m_AnchorMax; m_SizeDelta = r.m_SizeDelta; m_Pivot = r.m_Pivot;
		}

		internal override void CopyLocal(Transform other)
		{
			base.CopyLocal(other);
			RectTransform r = other as RectTransform;
			if ((object)r == null) return;
			m_AnchorMin = r.m_AnchorMin; m_AnchorMax = r.m_AnchorMax; m_SizeDelta = r.m_SizeDelta; m_Pivot = r.m_Pivot;
		}

		Vector2 ParentSize
		{
			get
			{
				RectTransform p = m_Parent as RectTransform;
				return (object)p == null ? new Vector2(Screen.width, Screen.height) : p.rect.size;
			}
		}

		public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
		public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
		/// <summary>
		/// Here anchoredPosition is simply the x and y of the local position, but in Unity it is
		/// measured from the anchor reference point and differs from localPosition unless the
		/// anchors sit at the parent's pivot.
		/// </summary>
		public Vector2 anchoredPosition
		{
			get { return new Vector2(m_LocalPosition.x, m_LocalPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, m_LocalPosition.z); }
		}
		public Vector3 anchoredPosition3D
		{
			get { return m_LocalPosition; }
			set { localPosition = value; }
		}
		public Vector2 offsetMin
		{
			get { return anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot); }
			set
			{
				Vector2 offset = value - offsetMin;
				m_SizeDelta -= offset;
				anchoredPosition += Vector2.Scale(offset, Vector2.one - m_Pivot);
			}
		}
		public Vector2 offsetMax
		{
			get { return anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
			set
			{
				Vector2 offset = value - offsetMax;
				m_SizeDelta += offset;
				anchoredPosition += Vector2.Scale(offset, m_Pivot);
			}
		}
		public Rect rect
		{
			get
			{
				Vector2 size = m_SizeDelta + Vector2.Scale(m_AnchorMax - m_AnchorMin, ParentSize);
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}

		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
			fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
			fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
		}
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
		}
	}
}

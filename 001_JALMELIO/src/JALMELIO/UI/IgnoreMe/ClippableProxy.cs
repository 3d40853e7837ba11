/*
 * Forwards clipping calls to the real IClippable while reporting a different GameObject and
 * RectTransform. Code that looks up a mask from a clippable's transform therefore starts from the
 * proxy's place in the hierarchy instead of the real component's.
 */
using UnityEngine.UI;
using UnityEngine;

namespace JALMELIO.UI.IgnoreMe
{
	internal class ClippableProxy : IClippable
	{
		private GameObject _proxy;
		private RectTransform _proxyRectTransform;
		private IClippable _actualClippable;

		public ClippableProxy(GameObject proxy, IClippable actualClippable)
		{
			_proxy = proxy;
			_proxyRectTransform = proxy.transform as RectTransform;
			_actualClippable = actualClippable;
		}

		public ClippableProxy SetProxy(GameObject proxy)
		{
			_proxy = proxy;
			_proxyRectTransform = proxy.transform as RectTransform;
			return this;
		}

		/// <summary>
		/// Chainable like the GameObject overload, but keeps the given RectTransform directly
		/// instead of casting.
		/// </summary>
		public ClippableProxy SetProxy(RectTransform proxyRectTransform)
		{
			_proxy = proxyRectTransform.gameObject;
			_proxyRectTransform = proxyRectTransform;
			return this;
		}

		public void RecalculateClipping()
		{
			_actualClippable.RecalculateClipping();
		}

		public void Cull(Rect clipRect, bool validRect)
		{
			_actualClippable.Cull(clipRect, validRect);
		}

		public void SetClipRect(Rect value, bool validRect)
		{
			_actualClippable.SetClipRect(value, validRect);
		}

		public GameObject gameObject { get { return _proxy; } }
		public RectTransform rectTransform { get { return _proxyRectTransform; } }
	}
}

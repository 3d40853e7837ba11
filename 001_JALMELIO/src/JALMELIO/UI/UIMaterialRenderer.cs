/*
 * Lets ordinary Renderers inside a UI canvas be clipped by a RectMask2D, and tinted, by writing
 * shader properties into their materials. OnEnable, OnDisable and parent changes call
 * UpdateClipParent, which registers with the nearest RectMask2D found from the closest
 * RectTransform at or above this object and unregisters from the old mask. The mask then calls
 * SetClipRect, which converts its rect to world coordinates and writes it as _ClipRect. Grayscale
 * and overlay amounts are stored and reapplied on every enable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using UnityEngine.UI;
using JALMELIO.Extension;

namespace JALMELIO.UI
{
	public class UIMaterialRenderer : UIBehaviour, IClippable
	{
		/// <summary>
		/// When null or empty at Awake, this list is filled with the Renderers on this GameObject.
		/// Entries may be null and are skipped.
		/// </summary>
		public List<Renderer> renderers;

		private RectMask2D parentMask;
		private bool subscribed;
		private JALMELIO.UI.IgnoreMe.ClippableProxy _clippableProxy;
		
		/// <summary>
		/// Created lazily around this component. UpdateClipParent retargets it to a RectTransform
		/// before each mask lookup.
		/// </summary>
		private JALMELIO.UI.IgnoreMe.ClippableProxy ClippableProxy
		{
			get
			{
				if (_clippableProxy == null)
				{
					_clippableProxy = new JALMELIO.UI.IgnoreMe.ClippableProxy(gameObject, this);
				}
				return _clippableProxy;
			}
			set { _clippableProxy = value; }
		}

		private float _grayscaleAmount = 0f;
		private float _overlayAmount = 0f;

		private RectTransform _rectTransform;
		public RectTransform rectTransform
		{
			get
			{
				if (_rectTransform == null)
				{
					_rectTransform = transform as RectTransform;
				}
				return _rectTransform;
			}
		}

		
		private Canvas _canvas;
		/// <summary>
		/// GetComponentsInParent lists this object first and its ancestors after, so the last entry
		/// is the outermost Canvas. The result is cached and not refreshed on reparenting.
		/// </summary>
		public Canvas canvas
		{
			get
			{
				if (_canvas == null)
				{
					var canvases = GetComponentsInParent<Canvas>();
					_canvas = canvases[canvases.Length - 1];
				}
				return _canvas;
			}
		}

		GameObject IClippable.gameObject
		{
			get { return gameObject; }
		}

		protected override void Awake()
		{
			base.Awake();
			if (renderers == null || renderers.Count == 0)
			{
				if (renderers == null)
				{
					renderers = new List<Renderer>();
				}
				else
				{
					renderers.Clear();
				}
				renderers.AddRange(GetComponents<Renderer>());
			}
		}

		/// <summary>
		/// subscribed must be set before UpdateClipParent, which only unregisters when it is false.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			subscribed = true;
			UpdateClipParent();
			ApplyGrayscale();
			ApplyOverlay();
		}

		protected override void OnDisable()
		{
			subscribed = false;
			UpdateClipParent();
			base.OnDisable();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
		}

		protected override void OnTransformParentChanged()
		{
			base.OnTransformParentChanged();
			UpdateClipParent();
		}

		/// <summary>
		/// Call UpdateClipParent() on parent transform changes
		/// </summary>
		public void RecalculateClipping()
		{
			UpdateClipParent();
		}

		/// <summary>
		/// Walks up from this transform to the first RectTransform, which may be its own, so a
		/// plain Transform child of UI still finds the enclosing mask. An object inactive in the
		/// hierarchy gets no mask and is removed from the old one.
		/// </summary>
		private void UpdateClipParent()
		{
			if (subscribed)
			{
				var newParent = default(RectMask2D);
				Transform currentTrans = transform;
				RectTransform rt = null;

				if (gameObject.activeInHierarchy)
				{
					while (rt == null && (currentTrans != null))
					{
						rt = currentTrans as RectTransform;
						currentTrans = currentTrans.parent;
					}
					newParent = (rt != null) ? MaskUtilities.GetRectMaskForClippable(ClippableProxy.SetProxy(rt)) : null;
				}

				// Ensure the rect mask is synced with the layer mask
				if (newParent != parentMask && parentMask != null)
				{
					// Cleared during the call so the empty, invalid rect the mask sends on removal
					// takes the no-clipping branch of SetClipRect instead of clipping everything.
					subscribed = false;
					parentMask.RemoveClippable(this);
					subscribed = true;
				}

				if (newParent != null)
				{
					newParent.AddClippable(this);
				}

				parentMask = newParent;
			}
			else if (parentMask != null)
			{
				parentMask.RemoveClippable(this);
				parentMask = null;
			}
		}

		/// <summary>
		/// Culling requests from the mask are ignored, so the mask never disables the renderers.
		/// </summary>
		public void Cull(Rect clipRect, bool validRect)
		{
		}

		/// <summary>
		/// Both corners go from canvas space to world space, then to screen space, where Floor() is
		/// applied to min and Ceil() to max before converting back to world space. This needs the
		/// root canvas to have a worldCamera.
		/// </summary>
		public void SetClipRect(Rect value, bool validRect)
		{
			
			if (renderers != null && renderers.Count > 0)
			{
				var count = renderers.Count;
				if (subscribed || validRect)
				{
					// the client expects us to clip
					Vector3 min = canvas.transform.TransformPoint(new Vector3(value.xMin, value.yMin, 0f));
					min = canvas.worldCamera.ScreenToWorldPoint(canvas.worldCamera.WorldToScreenPoint(min).Floor());
					Vector3 max = canvas.transform.TransformPoint(new Vector3(value.xMax, value.yMax, 0f));
					max = canvas.worldCamera.ScreenToWorldPoint(canvas.worldCamera.WorldToScreenPoint(max).Ceil());
					Vector4 clipRect = new Vector4(min.x, min.y, max.x, max.y);

					for (var i = 0; i < count; i++)
					{
						var renderer = renderers[i];
						if (renderer == null)
						{
							continue;
						}

						// Renderer.materials returns this renderer's own material instances, so
						// these values do not change shared material assets.
						for (var j = 0; j < renderer.materials.Length; j++)
						{
							var material = renderer.materials[j];
							if (material.HasProperty("_ClipRect"))
							{
								material.SetVector("_ClipRect", clipRect);
							}
						}
					}
				} 
				else
				{
					// no clipping
					var clipRect = new Vector4(float.MinValue, float.MinValue, float.MaxValue, float.MaxValue);
					// A rect from float.MinValue to float.MaxValue lets every pixel through.
					for (var i = 0; i < count; i++)
					{
						var renderer = renderers[i];
						if (renderer == null)
						{
							continue;
						}

						for (var j = 0; j < renderer.materials.Length; j++)
						{
							var material = renderer.materials[j];
							if (material.HasProperty("_ClipRect"))
							{
								material.SetVector("_ClipRect", clipRect);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Clamps to 0..1, so 1.5 becomes 1, and stores the value so OnEnable can reapply it.
		/// </summary>
		public void SetGrayscaleAmount(float grayscaleAmount)
		{
			_grayscaleAmount = Mathf.Clamp(grayscaleAmount, 0f, 1f);
			ApplyGrayscale();
		}

		private void ApplyGrayscale()
		{
			var count = renderers.Count;
			for (var i = 0; i < count; i++)
			{
				var renderer = renderers[i];
				if (renderer == null)
				{
					continue;
				}

				for (var j = 0; j < renderer.materials.Length; j++)
				{
					var material = renderer.materials[j];
					if (material.HasProperty("_GrayscaleAmount"))
					{
						material.SetFloat("_GrayscaleAmount", _grayscaleAmount);
					}
				}
			}
		}

		public void SetOverlayAmount(float overlayAmount)
		{
			_overlayAmount = Mathf.Clamp(overlayAmount, 0f, 1f);
			ApplyOverlay();
		}

		private void ApplyOverlay()
		{
			var count = renderers.Count;
			for (var i = 0; i < count; i++)
			{
				var renderer = renderers[i];
				if (renderer == null)
				{
					continue;
				}

				for (var j = 0; j < renderer.materials.Length; j++)
				{
					var material = renderer.materials[j];
					if (material.HasProperty("_OverlayAmount"))
					{
						material.SetFloat("_OverlayAmount", _overlayAmount);
					}
				}
			}
		}
	}
}

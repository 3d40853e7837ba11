/*
 * Drives a "_HighlightColor" shader property across HUD materials and single graphics from the
 * city camera's vignette. In city view it observes the vignette and mirrors its active flag and
 * color. Switching to realm view stops observing and forces Active off. When inactive, highlights
 * are white and registered canvas groups accept input. Both setters do nothing unless the value
 * actually changes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HudMaterialController : MonoBehaviour
{
	public Material textHighlightMaterial;

	public Material[] hudHighlightMaterials;

	public List<CanvasGroup> hudCanvasGroups = new List<CanvasGroup>();

	/// <summary>
	/// Tracks whether OnVignetteUpdate is registered, so view switches neither add it twice nor
	/// remove it when absent.
	/// </summary>
	private bool observing;

	private List<Material> highlightMaterialSet;

	private List<Graphic> highlightGraphicOverrideSet;

	private Color _color = Color.white;

	private bool _active = true;

	public Color Color
	{
		get
		{
			return _color;
		}
		set
		{
			if (_color != value)
			{
				_color = value;
				foreach (Material item in highlightMaterialSet)
				{
					if (item.HasProperty("_HighlightColor"))
					{
						// While inactive, a new color is stored but white is written, so the color
						// shows only once Active turns true.
						item.SetColor("_HighlightColor", (!_active) ? Color.white : _color);
					}
				}
				foreach (Graphic item2 in highlightGraphicOverrideSet)
				{
					// materialForRendering is read on every update because it can differ from the
					// graphic's assigned material, for example under a Mask.
					if (item2.materialForRendering.HasProperty("_HighlightColor"))
					{
						item2.materialForRendering.SetColor("_HighlightColor", (!_active) ? Color.white : _color);
					}
				}
			}
		}
	}

	public bool Active
	{
		get
		{
			return _active;
		}
		set
		{
			if (_active != value)
			{
				_active = value;
				foreach (Material item in highlightMaterialSet)
				{
					if (item.HasProperty("_HighlightColor"))
					{
						item.SetColor("_HighlightColor", (!_active) ? Color.white : _color);
					}
				}
				foreach (Graphic item2 in highlightGraphicOverrideSet)
				{
					if (item2.materialForRendering.HasProperty("_HighlightColor"))
					{
						item2.materialForRendering.SetColor("_HighlightColor", (!_active) ? Color.white : _color);
					}
				}
				foreach (CanvasGroup hudCanvasGroup in hudCanvasGroups)
				{
					// Input is the inverse of the highlight: while it is active, HUD groups are
					// not interactable.
					hudCanvasGroup.interactable = !_active;
				}
			}
		}
	}

	private void Awake()
	{
		// The lists exist from Awake, so AddHudMaterial and AddHudGraphic work even when called
		// before this Start.
		highlightMaterialSet = new List<Material>();
		highlightGraphicOverrideSet = new List<Graphic>();
	}

	private void Start()
	{
		highlightMaterialSet.AddRange(hudHighlightMaterials);
		SingletonBehaviour<NavigationController>.Instance.ObserveCamera(OnCameraSwitch);
		// Called directly so the current view is applied at startup, not only after a later
		// switch.
		OnCameraSwitch();
	}

	public void OnCameraSwitch()
	{
		NavigationController instance = SingletonBehaviour<NavigationController>.Instance;
		if (instance.inCityView)
		{
			if (!observing)
			{
				SingletonBehaviour<NavigationController>.Instance.cityCameraController.VignetteController.Observe(OnVignetteUpdate);
				observing = true;
			}
		}
		else if (instance.inRealmView)
		{
			if (observing)
			{
				SingletonBehaviour<NavigationController>.Instance.cityCameraController.VignetteController.RemoveObservation(OnVignetteUpdate);
				observing = false;
			}
			Active = false;
		}
	}

	public void OnVignetteUpdate(bool active, Color color)
	{
		Active = active;
		Color = color;
	}

	public void AddHudObject(GameObject hud)
	{
		CanvasGroup component = hud.GetComponent<CanvasGroup>();
		if (component != null)
		{
			hudCanvasGroups.Add(component);
			// A late-added group gets the current state here, since the Active setter only updates
			// groups present when it changes.
			component.interactable = !_active;
		}
	}

	public void AddHudMaterial(Material newMaterial)
	{
		highlightMaterialSet.Add(newMaterial);
	}

	public void AddHudGraphic(Graphic newGraphic)
	{
		highlightGraphicOverrideSet.Add(newGraphic);
	}
}

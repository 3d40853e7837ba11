/*
 * Pushes the vignette radius, highlight color and center point to a list of materials, and tells
 * observers the active flag and color. Awake copies the inspector materials into
 * fullMaterialsList, which every setter walks. Materials added later are reference-counted in
 * observingMaterials. Each setter does nothing when the value is unchanged. When a null material
 * turns up, the setter flags it and then prunes null entries from the list. A separate set of
 * target objects lets callers get white instead of the vignette color for chosen objects.
 */
using System.Collections.Generic;
using JALMELIO.Utility;
using UnityEngine;

public class VignetteController : MonoBehaviour
{
  public delegate void VignetteObserver(bool active, Color color);

  [Header("Settings")]
  public Material[] vignetteMaterials;

  public float targetRadius;
  public List<Material> fullMaterialsList;
  /// <summary>
  /// Counts only materials added through AddVignetteMaterial. Inspector materials have no entry
  /// here.
  /// </summary>
  public Dictionary<Material, int> observingMaterials = new Dictionary<Material, int>();

  private bool materialError;
  /// <summary>
  /// _radius starts at 0, so setting Radius to 0 before any other value changes nothing.
  /// </summary>
  private float _radius;

  public float Radius
  {
    get { return _radius; }
    set
    {
      if (_radius != value)
      {
        _radius = value;
        materialError = false;
        // Radius changes do not notify observers, because observers only receive the active flag
        // and the color.
        for (int i = 0, max = fullMaterialsList.Count; i < max; i++)
        {
          var vignetteMaterial = fullMaterialsList[i];
          UpdateRadius(vignetteMaterial);
        }
        // Pruning waits until after the loop, since removing entries while indexing forward would
        // skip materials.
        ResolveMaterialErrors();
      }
    }
  }

  protected void UpdateRadius(Material material)
  {
    // Materials whose shader lacks the property are skipped quietly. Unity's overloaded null check
    // also treats a destroyed material as null.
    if (material != null && material.HasProperty("_Radius"))
    {
      material.SetFloat("_Radius", _radius);
    }

    // A null entry is logged and flagged so that ResolveMaterialErrors in the calling setter
    // removes it.
    if (material == null)
    {
      materialError = true;
      Logging.LogError("Null material registered in vignette controller!");
    }
  }

  private Color _color = Color.clear;

  public Color Color
  {
    get { return _color; }
    set
    {
      if (_color != value)
      {
        _color = value;
        materialError = false;
        for (int i = 0, max = fullMaterialsList.Count; i < max; i++)
        {
          var vignetteMaterial = fullMaterialsList[i];
          UpdateColor(vignetteMaterial);
        }
        ResolveMaterialErrors();
        NotifyObservers();
      }
    }
  }

  protected void UpdateColor(Material material)
  {
    if (material != null && material.HasProperty("_HighlightColor"))
    {
      material.SetColor("_HighlightColor", _color);
    }

    if (material == null)
    {
      materialError = true;
      Logging.LogError("Null material registered in vignette controller!");
    }
  }

  private Vector3 _center;

  public Vector3 Center
  {
    get { return _center; }
    set
    {
      if (_center != value)
      {
        _center = value;
        materialError = false;
        for (int i = 0, max = fullMaterialsList.Count; i < max; i++)
        {
          var vignetteMaterial = fullMaterialsList[i];
          UpdateCenter(vignetteMaterial);
        }
        ResolveMaterialErrors();
        NotifyObservers();
      }
    }
  }

  protected void UpdateCenter(Material material)
  {
    if (material != null && material.HasProperty("_CenterPoint"))
    {
      material.SetVector("_CenterPoint", _center);
    }

    if (material == null)
    {
      materialError = true;
      Logging.LogError("Null material registered in vignette controller!");
    }
  }

  private bool _active;

  public bool Active
  {
    get { return _active; }
    set
    {
      if (_active != value)
      {
        _active = value;
        NotifyObservers();
      }
    }
  }

  private HashSet<VignetteObserver> vignetteObservers = new HashSet<VignetteObserver>();

  private void Awake()
  {
    fullMaterialsList = new List<Material>(vignetteMaterials);
    // _color starts as clear, so this assignment pushes white to every inspector material.
    Color = Color.white;
    // _active already starts false, so this assignment does not notify anyone.
    Active = false;
  }

  /// <summary>
  /// Targets are matched by object equality. The set is only emptied by ClearVignetteTargets.
  /// </summary>
  private HashSet<object> vignetteTargets = new HashSet<object>();

  public void AddVignetteTarget(object target)
  {
    vignetteTargets.Add(target);
  }

  public bool IsVignetteTarget(object target)
  {
    return vignetteTargets.Contains(target);
  }

  public Color GetObjectColor(object target)
  {
    return IsVignetteTarget(target) ? Color.white : _color;
  }

  public void ClearVignetteTargets()
  {
    vignetteTargets.Clear();
  }

  public void Observe(VignetteObserver callback)
  {
    // HashSet.Add returns false for a delegate that is already registered. Only a new observer is
    // called straight away with the current state.
    if (vignetteObservers.Add(callback))
    {
      callback(Active, Color);
    }
  }

  public void RemoveObservation(VignetteObserver callback)
  {
    vignetteObservers.Remove(callback);
  }

  public void NotifyObservers()
  {
    if (vignetteObservers.Count > 0)
    {
      // Observers are called from a copy, so a callback can add or remove observers without
      // breaking the enumeration of the set.
      var array = new VignetteObserver[vignetteObservers.Count];
      vignetteObservers.CopyTo(array, 0);

      for (var i = 0; i < array.Length; i++)
      {
        array[i](Active, Color);
      }
    }
  }

  public void AddVignetteMaterial(Material materialToAdd)
  {
    if (materialToAdd == null)
    {
      return;
    }

    // The initial value is overwritten by TryGetValue, which sets it to 0 on a miss.
    int numberOfObserver = 1;
    if (!observingMaterials.TryGetValue(materialToAdd, out numberOfObserver))
    {
      observingMaterials.Add(materialToAdd, 1);
      fullMaterialsList.Add(materialToAdd);
      // A new material gets the current radius, color and center at once, without waiting for the
      // next change.
      UpdateRadius(materialToAdd);
      UpdateColor(materialToAdd);
      UpdateCenter(materialToAdd);
    }
    else
    {
      // A material added again raises its count and has the current values pushed once more.
      observingMaterials[materialToAdd] = numberOfObserver + 1;
      UpdateRadius(materialToAdd);
      UpdateColor(materialToAdd);
      UpdateCenter(materialToAdd);
    }
  }

  public void RemoveVignetteMaterial(Material materialToRemove)
  {
    // A null argument cannot be looked up, so it only triggers pruning of null entries from the
    // list.
    if (materialToRemove == null)
    {
      materialError = true;
      ResolveMaterialErrors();
      return;
    }

    int numberOfObservers = 0;
    // Materials that only came from the inspector have no count, so removing them does nothing.
    if (observingMaterials.TryGetValue(materialToRemove, out numberOfObservers))
    {
      // A material added twice has count 2. The first remove leaves 1, and the second drops it
      // from both collections.
      if (numberOfObservers == 1)
      {
        observingMaterials.Remove(materialToRemove);
        fullMaterialsList.Remove(materialToRemove);
      }
      else
      {
        observingMaterials[materialToRemove] = numberOfObservers - 1;
      }
    }
  }

  /// <summary>
  /// This list is reused across calls to collect the indices of null entries.
  /// </summary>
  private List<int> removals = new List<int>();

  private void ResolveMaterialErrors()
  {
    if (materialError)
    {
      removals.Clear();

      // Scanning backward collects indices in descending order, so removing them in that order
      // keeps the remaining indices valid. For example, nulls at 1 and 3 are removed as 3 and then
      // 1.
      for (var i = fullMaterialsList.Count - 1; i >= 0; i--)
      {
        var obj = fullMaterialsList[i];
        if (obj == null)
        {
          removals.Add(i);
        }
      }
      foreach (var removaldex in removals)
      {
        fullMaterialsList.RemoveAt(removaldex);
      }
    }
  }
}

/*
 * Swaps a TextMeshPro colour gradient preset to match a progress bar style, using the first entry
 * in styleMaps whose style matches; with no match the gradient stays as it is. Text is fetched in
 * Awake, so SetStyle depends on Awake having run.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(TMPro.TMP_Text))]
public class ProgressGradientTextController : MonoBehaviour
{
  public TMPro.TMP_Text Text { get; private set; }

  [Serializable]
  public class StyleMapping
  {
    public ProgressBarStyleEnum style;
    public TMPro.TMP_ColorGradient gradient;
  }

  public StyleMapping[] styleMaps;

  void Awake()
  {
    Text = GetComponent<TMPro.TMP_Text>();
  }

  public void SetStyle(ProgressBarStyleEnum style)
  {
    foreach (var styleMap in styleMaps)
    {
      if (styleMap.style == style)
      {
        Text.colorGradientPreset = styleMap.gradient;
        break;
      }
    }
  }
}

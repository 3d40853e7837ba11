/*
 * Drives a sliced-sprite progress bar: it stores a min/max range and a current value, turns that
 * value into anchor positions on the foreground image, and writes a formatted label to any of four
 * optional text components. Callers set the range with Setup, then feed values through
 * SetProgress, SetRemainder or SetProgressNormalized, each of which clamps into the range and
 * calls UpdateProgress. Sprites, fonts and colours come from the shared UI asset container, keyed
 * by size and style and tinted by a colour multiplier that SetColorMultiplier reapplies. While the
 * layout width is still zero, drawing is put off to the end of the frame.
 */
using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ProgressBarStyleController : UIBehaviour
{
  /// <summary>
  /// Together with style and background, this is the key for the assets fetched in SetStyle.
  /// </summary>
  public ProgressBarSizeEnum size;
  public ProgressBarStyleEnum style;
  public ProgressBarBackgroundEnum background;
  /// <summary>
  /// Chooses which label format UpdateProgress builds.
  /// </summary>
  public ProgressBarDisplayType displayType;

  [Header("Components")]
  public Image progressBar;
  public Text externalValueText;
  public TMPro.TextMeshProUGUI externalValueTextTMP;
  public Text internalValueText;
  public TMPro.TextMeshProUGUI internalValueTextTMP;

  [Header("Settings")]
  public bool displayInternalValue;
  /// <summary>
  /// When true the bar fills from the right: anchorMax stays at one and only anchorMin.x moves.
  /// </summary>
  public bool reversed;
  /// <summary>
  /// Passed to FormatAbbreviatedTimeSpan for the abbreviated time display only.
  /// </summary>
  public int unitSize;
  /// <summary>
  /// Appended after a space to numeric labels; null or empty adds nothing.
  /// </summary>
  public string unitName = string.Empty;
  /// <summary>
  /// When true the label shows the clamped value; when false it shows the value as passed, so 120
  /// on a 0–100 bar reads 120 while the bar is full.
  /// </summary>
  public bool capText = true;
  /// <summary>
  /// When true, SetStyle leaves fonts, text colours and outlines of all text components as they
  /// are.
  /// </summary>
  public bool keepOriginalTextStyle;

  /// <summary>
  /// Resolved through GetNameOfNumber and handed to FormatDecimal for the integer and decimal
  /// displays.
  /// </summary>
  public KrakenUtility.IndexToNameOfNumberMapping shortenFromThisNumberIndex = KrakenUtility.IndexToNameOfNumberMapping.KILO;

  /// <summary>
  /// Image on this same GameObject, found in SetVisuals; it must be set before SetStyle applies a
  /// background.
  /// </summary>
  private Image backgroundImage;
  private Image foregroundImage;
  /// <summary>
  /// When non-null, shown in place of the formatted label.
  /// </summary>
  private string textOverride;
  private float minValue;
  private float maxValue = 1.0f;
  private float currentValue;
  /// <summary>
  /// Value used for the label, which differs from currentValue when capText is false.
  /// </summary>
  private float textValue;
  /// <summary>
  /// Multiplied into every colour SetStyle applies; white leaves the asset colours unchanged.
  /// </summary>
  private Color colorMultiplier = Color.white;

  /// <summary>
  /// Set once DelayedLayout has run; after that UpdateProgress no longer waits for a positive
  /// width.
  /// </summary>
  private bool delayedLayoutExecuted = false;

  public UIAssetContainer assets
  {
    get
    {
      // Looked up on every access, so the asset controller singleton must exist whenever SetStyle
      // runs.
      return SingletonBehaviour<AssetContainerController>.Instance.uiAsset;
    }
  }

  public float MaxValue
  {
    get
    {
      return maxValue;
    }
    private set
    {
    }
  }

  float CurrentValue
  {
    get
    {
      return currentValue;
    }
    set
    {
      // A NaN is reported but still stored, so it carries on into UpdateProgress.
      if (float.IsNaN(value))
      {
        KrakenApplication.Instance.feedbackManager.SendDebugInfo("zenbeRa - ProgressBarStyleController - CurrentValue - value is NaN: " + value, null, null, true);
      }
      currentValue = value;
    }
  }

  /// <summary>
  /// Caches both images and applies the serialized style and background; Awake calls it so later
  /// SetStyle calls find the images set.
  /// </summary>
  public void SetVisuals()
  {
    backgroundImage = GetComponent<Image>();
    foregroundImage = progressBar;
    SetStyle(style, background);
  }

  protected override void Awake()
  {
    base.Awake();
    SetVisuals();
  }

  /// <summary>
  /// Shorthand for a range that starts at zero.
  /// </summary>
  public void Setup(float maxValue)
  {
    if (float.IsNaN(maxValue))
    {
      KrakenApplication.Instance.feedbackManager.SendDebugInfo("zenbeRa - ProgressBarStyleController - Setup - maxValue is NaN: " + maxValue, null, null, true);
    }
    Setup(0.0f, maxValue);
  }

  /// <summary>
  /// Only stores the range: bar and label stay unchanged until a value setter or UpdateProgress
  /// runs. Equal bounds are reported but still accepted.
  /// </summary>
  public void Setup(float minValue, float maxValue)
  {
    if (float.IsNaN(maxValue) || float.IsNaN(minValue))
    {
      KrakenApplication.Instance.feedbackManager.SendDebugInfo("zenbeRa - ProgressBarStyleController - Setup - something is NaN - maxValue: " + maxValue + "     minValue: " + minValue, null, null, true);
    }
    if (minValue == maxValue)
    {
      KrakenApplication.Instance.feedbackManager.SendDebugInfo("zenbeRa - ProgressBarStyleController - Setup - minValue and maxValue are the same - When do you wanna do this?? - maxValue: " + maxValue + "     minValue: " + minValue, null, null, true);
      Debug.LogError("zenbeRa - ProgressBarStyleController - Setup - minValue and maxValue are the same - When do you wanna do this?? - maxValue: " + maxValue + "     minValue: " + minValue);
    }
    this.minValue = minValue;
    this.maxValue = maxValue;
  }

  /// <summary>
  /// Example: range 0–100, value 120 gives currentValue 100 and a full bar; the label reads 100
  /// with capText, otherwise 120.
  /// </summary>
  public void SetProgress(float value)
  {
    if (float.IsNaN(value))
    {
      KrakenApplication.Instance.feedbackManager.SendDebugInfo("zenbeRa - ProgressBarStyleController - SetProgress - something is NaN - value: " + value, null, null, true);
      Debug.LogError("zenbeRa - ProgressBarStyleController - SetProgress - something is NaN - value: " + value);
    }
    CurrentValue = Mathf.Clamp(value, minValue, maxValue);
    textValue = (capText ? currentValue : value);
    UpdateProgress();
  }

  /// <summary>
  /// Treats value as the amount left: range 0–100, value 30 gives currentValue 70, a bar 70% full.
  /// Values above maxValue clamp to minValue.
  /// </summary>
  public void SetRemainder(float value)
  {
    if (float.IsNaN(value))
    {
      KrakenApplication.Instance.feedbackManager.SendDebugInfo("zenbeRa - ProgressBarStyleController - SetRemainder - something is NaN - value: " + value, null, null, true);
    }
    CurrentValue = Mathf.Clamp(maxValue - value, minValue, maxValue);
    textValue = (capText ? currentValue : maxValue - value);
    UpdateProgress();
  }

  /// <summary>
  /// Maps a 0–1 fraction onto the range after clamping it: range 10–20, progress 0.5 gives
  /// currentValue 15.
  /// </summary>
  public void SetProgressNormalized(float progress)
  {
    if (float.IsNaN(progress))
    {
      KrakenApplication.Instance.feedbackManager.SendDebugInfo("zenbeRa - ProgressBarStyleController - SetProgressNormalized - something is NaN - progress: " + progress, null, null, true);
    }
    CurrentValue = minValue + (maxValue - minValue) * Mathf.Clamp(progress, 0f, 1f);
    textValue = (capText ? currentValue : minValue + maxValue * progress);
    UpdateProgress();
  }

  public void UpdateProgress()
  {
    // Before first layout the RectTransform can report zero width, which would make minBounds
    // divide by zero, so the bar is hidden and redrawn at end of frame. An inactive object cannot
    // start the coroutine and simply returns.
    if (!delayedLayoutExecuted)
    {
      if ((transform as RectTransform).rect.size.x <= 0)
      {
        if (gameObject.activeInHierarchy)
        {
          progressBar.gameObject.SetActive(false);

          StartCoroutine(DelayedLayout());
        }
        return;
      }
    }

    // With no sprite there are no borders to measure, so neither bar nor label is updated.
    if (progressBar.sprite == null)
    {
      return;
    }

    // Sprite borders are in sprite pixels; scaling by 100 over pixelsPerUnit turns them into
    // layout units, so a sprite at 100 pixels per unit keeps its pixel count.
    float borderLeft = progressBar.sprite.border.x * 100.0f / progressBar.sprite.pixelsPerUnit;
    float borderRight = progressBar.sprite.border.z * 100.0f / progressBar.sprite.pixelsPerUnit;
    // Fraction of the bar width taken by both borders: borders 10 and 10 on a 200-wide bar give
    // 0.1.
    float minBounds = (borderLeft + borderRight) / (transform as RectTransform).rect.size.x;

    // Fraction of the range covered, 0 at minValue and 1 at maxValue.
    float displayValue = (CurrentValue - minValue) / (maxValue - minValue);

    // A zero range at zero would give 0/0; it is drawn as full instead.
    if (maxValue == 0.0f && maxValue == minValue) displayValue = 1.0f;

    // An empty bar is hidden, because any shown bar is at least minBounds wide.
    progressBar.gameObject.SetActive(displayValue > 0);
    // Fill spreads displayValue over the width beyond the borders: minBounds 0.1 and displayValue
    // 0.5 give anchorMax.x 0.55, or reversed anchorMin.x 0.45, leaving 0.55 of the width from the
    // right.
    if (reversed)
    {
      progressBar.rectTransform.anchorMin = new Vector2((((1.0f - displayValue) * (1.0f - minBounds))), progressBar.rectTransform.anchorMin.y);
      progressBar.rectTransform.anchorMax = Vector2.one;
    }
    else
    {
      progressBar.rectTransform.anchorMin = Vector2.zero;
      progressBar.rectTransform.anchorMax = new Vector2((minBounds + (displayValue * (1.0f - minBounds))), progressBar.rectTransform.anchorMax.y);
    }

    // NaN anchors are reported with every input of the calculation, but the anchors stay as set.
    if (float.IsNaN(progressBar.rectTransform.anchorMin.x) ||
        float.IsNaN(progressBar.rectTransform.anchorMin.y) ||
        float.IsNaN(progressBar.rectTransform.anchorMax.x) ||
        float.IsNaN(progressBar.rectTransform.anchorMax.y))
    {
      KrakenApplication.Instance.feedbackManager.SendDebugInfo("zenbeRa - ProgressBarStyleController - UpdateProgress - something is NaN:\n" +
                                                               "currentValue: " + currentValue + "     maxValue: " + maxValue + "     minValue: " + minValue + "     displayValue: " + displayValue + "     minBounds: " + minBounds + "     progressBar.rectTransform.anchorMin.x: " + progressBar.rectTransform.anchorMin.x +
                                                               "     progressBar.rectTransform.anchorMin.y: " + progressBar.rectTransform.anchorMin.y + "     progressBar.rectTransform.anchorMax.x: " + progressBar.rectTransform.anchorMax.x + "     progressBar.rectTransform.anchorMax.y: " + progressBar.rectTransform.anchorMax.y + "     borderLeft: " + borderLeft +
                                                               "     borderRight: " + borderRight + "     (transform as RectTransform).rect.size.x: " + (transform as RectTransform).rect.size.x, null, null, true);

      Debug.LogError("zenbeRa - ProgressBarStyleController - UpdateProgress - something is NaN:\n" +
                     "currentValue: " + currentValue + "     maxValue: " + maxValue + "     minValue: " + minValue + "     displayValue: " + displayValue + "     minBounds: " + minBounds + "     progressBar.rectTransform.anchorMin.x: " + progressBar.rectTransform.anchorMin.x +
                     "     progressBar.rectTransform.anchorMin.y: " + progressBar.rectTransform.anchorMin.y + "     progressBar.rectTransform.anchorMax.x: " + progressBar.rectTransform.anchorMax.x + "     progressBar.rectTransform.anchorMax.y: " + progressBar.rectTransform.anchorMax.y + "     borderLeft: " + borderLeft +
                     "     borderRight: " + borderRight + "     (transform as RectTransform).rect.size.x: " + (transform as RectTransform).rect.size.x);
    }

    if (internalValueText != null || externalValueText != null || externalValueTextTMP != null || internalValueTextTMP != null)
    {
      // The override wins; the switch runs only when it is null.
      var text = textOverride;
      if (textOverride == null)
      {
        string unitString = (!string.IsNullOrEmpty(unitName) ? " " + unitName : string.Empty);
        var numberName = KrakenUtility.GetNameOfNumber(shortenFromThisNumberIndex);
        switch (displayType)
        {
          // Example: textValue 3.5, maxValue 10, unitName "km" gives "3.50/10.00 km", with
          // separators from the current culture.
          case ProgressBarDisplayType.PROGRESS_BAR_DISPLAY_FLOAT:
            text = string.Format("{0:n2}/{1:n2}{2}", textValue, maxValue, unitString);
            break;
          case ProgressBarDisplayType.PROGRESS_BAR_DISPLAY_INT:
            text = string.Format("{0}/{1}{2}", KrakenUtility.FormatDecimal((long)textValue, numberName), KrakenUtility.FormatDecimal((long)maxValue, numberName), unitString);
            break;
          case ProgressBarDisplayType.PROGRESS_BAR_DISPLAY_DECIMAL:
            text = string.Format("{0}/{1}{2}", KrakenUtility.FormatDecimal((long)textValue, numberName), KrakenUtility.FormatDecimal((long)maxValue, numberName), unitString);
            break;
          // Time displays show time left in seconds: range 0–60 and textValue 20 give 40 seconds.
          case ProgressBarDisplayType.PROGRESS_BAR_DISPLAY_TIME:
            text = KrakenUtility.FormatTimeSpan(TimeSpan.FromSeconds(maxValue - (textValue - minValue)));
            break;
          case ProgressBarDisplayType.PROGRESS_BAR_DISPLAY_TIME_PADDED:
            text = KrakenUtility.FormatTimeSpan(TimeSpan.FromSeconds(maxValue - (textValue - minValue)), true);
            break;
          case ProgressBarDisplayType.PROGRESS_BAR_DISPLAY_TIME_ABBREVIATED:
            text = KrakenUtility.FormatAbbreviatedTimeSpan(TimeSpan.FromSeconds(maxValue - (textValue - minValue)), true, unitSize);
            break;
          case ProgressBarDisplayType.PROGRESS_BAR_DISPLAY_VALUE_ONLY_FLOAT:
            text = string.Format("{0:n2}{1}", textValue, unitString);
            break;
          case ProgressBarDisplayType.PROGRESS_BAR_DISPLAY_VALUE_ONLY_INT:
            text = string.Format("{0}{1}", KrakenUtility.FormatDecimal((long)textValue, numberName), unitString);
            break;
          case ProgressBarDisplayType.PROGRESS_BAR_DISPLAY_VALUE_ONLY_DECIMAL:
            text = string.Format("{0}{1}", KrakenUtility.FormatDecimal((long)textValue, numberName), unitString);
            break;
          // Relative displays count from minValue: range 50–150 and textValue 80 give 30/100.
          case ProgressBarDisplayType.PROGRESS_BAR_DISPLAY_INT_RELATIVE:
            text = string.Format("{0}/{1}{2}", KrakenUtility.FormatDecimal((long)(textValue - minValue), numberName), KrakenUtility.FormatDecimal((long)(maxValue - minValue), numberName), unitString);
            break;
          case ProgressBarDisplayType.PROGRESS_BAR_DISPLAY_INT_RELATIVE_SPACE:
            text = string.Format("{0} / {1}{2}", KrakenUtility.FormatDecimal((long)(textValue - minValue), numberName), KrakenUtility.FormatDecimal((long)(maxValue - minValue), numberName), unitString);
            break;
          // Any other display type shows a placeholder instead of throwing.
          default:
            text = string.Format("NOT IMPLEMENTED");
            break;
        }
      }

      // The same text goes to every assigned component.
      if (internalValueText != null)
      {
        internalValueText.text = text;
      }

      if (internalValueTextTMP != null)
      {
        internalValueTextTMP.text = text;
      }

      if (externalValueText != null)
      {
        externalValueText.text = text;
      }

      if (externalValueTextTMP != null)
      {
        externalValueTextTMP.text = text;
      }
    }
  }

  /// <summary>
  /// Waits for end of frame so layout has sized the RectTransform, then redraws; the flag is set
  /// after the call, so that nested UpdateProgress still checks the width.
  /// </summary>
  private IEnumerator DelayedLayout()
  {
    yield return new WaitForEndOfFrame();

    UpdateProgress();

    delayedLayoutExecuted = true;
  }

  /// <summary>
  /// Redraws only when the override actually changes; passing null returns to the formatted label.
  /// </summary>
  public void SetTextOverride(string textOverride)
  {
    if (this.textOverride != textOverride)
    {
      this.textOverride = textOverride;
      UpdateProgress();
    }
  }

  public void ClearTextOverride()
  {
    SetTextOverride(null);
  }

  /// <summary>
  /// Each part is applied only when it is not NONE, so NONE keeps whatever sprite and colours are
  /// present. The passed values are stored either way, so SetColorMultiplier reapplies them.
  /// </summary>
  public void SetStyle(ProgressBarStyleEnum style, ProgressBarBackgroundEnum background)
  {
    if (style != ProgressBarStyleEnum.PROGRESS_BAR_STYLE_NONE)
    {
      var styleAsset = assets.GetProgressBarAsset(size, style);

      foregroundImage.sprite = styleAsset.progressBarSprite;
      foregroundImage.type = Image.Type.Sliced;
      foregroundImage.color = colorMultiplier;

      if (!keepOriginalTextStyle)
      {
        if (internalValueText != null)
        {
          internalValueText.font = styleAsset.font;
          internalValueText.fontSize = styleAsset.fontSize;
          internalValueText.color = styleAsset.textColor * colorMultiplier;

          // An Outline is added on first use and reused later, so repeated calls do not stack
          // outlines.
          var outline = internalValueText.GetComponent<Outline>();
          if (outline == null)
          {
            outline = internalValueText.gameObject.AddComponent<Outline>();
          }
          outline.effectColor = styleAsset.outlineColor * colorMultiplier;
        }
        if (internalValueTextTMP != null)
        {
          internalValueTextTMP.color = styleAsset.textColor * colorMultiplier;
          internalValueTextTMP.font = styleAsset.internalTMPFont;
          internalValueTextTMP.fontSharedMaterial = styleAsset.internalTMPMaterial;
          // The outline colour goes into the material's underlay colour, set after the shared
          // material is assigned.
          internalValueTextTMP.fontMaterial.SetColor("_UnderlayColor", styleAsset.outlineColor * colorMultiplier);
        }

        if (externalValueText != null)
        {
          externalValueText.color = styleAsset.externalTextColor * colorMultiplier;
          externalValueText.font = styleAsset.externalFont;
        }
        if (externalValueTextTMP != null)
        {
          externalValueTextTMP.color = styleAsset.externalTextColor * colorMultiplier;
          externalValueTextTMP.font = styleAsset.externalTMPFont;
          externalValueTextTMP.fontSharedMaterial = styleAsset.externalTMPMaterial;
        }
      }
    }

    if (background != ProgressBarBackgroundEnum.PROGRESS_BAR_BACKGROUND_NONE)
    {
      var backgroundAsset = assets.GetProgressBarBackgroundAsset(size, background);

      backgroundImage.sprite = backgroundAsset.progressBarBackgroundSprite;
      backgroundImage.type = Image.Type.Sliced;
      backgroundImage.color = backgroundAsset.progressBarBackgroundColor * colorMultiplier;
    }

    this.style = style;
    this.background = background;
  }

  /// <summary>
  /// Changes the label format and redraws at once.
  /// </summary>
  public void SetDisplayStyle(ProgressBarDisplayType displayType)
  {
    this.displayType = displayType;
    UpdateProgress();
  }

  /// <summary>
  /// Reapplies the current style and background so the new tint reaches images and text colours;
  /// the label text itself is not rebuilt.
  /// </summary>
  public void SetColorMultiplier(Color color)
  {
    colorMultiplier = color;
    SetStyle(style, background);
  }
}

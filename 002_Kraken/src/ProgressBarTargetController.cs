/*
 * Places a target marker along a progress bar at a 0–1 position and flips its banner and banner
 * label horizontally once the target passes bannerMirrorPoint. The position is recomputed whenever
 * TargetValue is set, on Start, and whenever this RectTransform's size changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ProgressBarTargetController : UIBehaviour
{
  public RectTransform progressTransform;
  public UnityEngine.UI.Image progressImage;

  [Space]
  public RectTransform targetTransform;
  public UnityEngine.UI.Image targetImage;
  public Transform bannerTransform;
  public Transform bannerLabelTransform;

  [Space]
  public TMPro.TextMeshProUGUI bannerLabel;

  [Range(0, 1)]
  [Space]
  public float bannerMirrorPoint = 0.5f;
  public string bannerLabelFormat = "{0}";

  private float targetValue;

  public float TargetValue
  {
    get
    {
      return targetValue;
    }
    set
    {
      targetValue = value;
      PlaceTarget();
    }
  }

  protected override void Start()
  {
    base.Start();
    PlaceTarget();
  }

  protected override void OnRectTransformDimensionsChange()
  {
    base.OnRectTransformDimensionsChange();
    PlaceTarget();
  }

  void PlaceTarget()
  {
    if (progressTransform == null || targetTransform == null)
    {
      return;
    }

    float borderSize = 0;
    if (progressImage != null && progressImage.sprite != null && progressImage.hasBorder)
    {
      // Left plus right sprite border, scaled from sprite pixels into layout units by 100 over
      // pixelsPerUnit; a sprite without borders adds nothing.
      borderSize = (progressImage.sprite.border.x + progressImage.sprite.border.z) * 100.0f / progressImage.sprite.pixelsPerUnit;
    }

    float positionWidth = (((RectTransform)progressTransform).rect.size.x - borderSize);
    // The target is clamped to 0–1 and placed past the border: width 300, border 20 and target 0.5
    // give x = 20 + 0.5 × 280 = 160.
    float position = borderSize + Mathf.Clamp(targetValue, 0, 1) * positionWidth;

    Vector2 anchoredPosition = targetTransform.anchoredPosition;
    anchoredPosition.x = position;
    targetTransform.anchoredPosition = anchoredPosition;

    if (bannerTransform != null)
    {
      Flip(bannerTransform, (targetValue > bannerMirrorPoint));
    }

    if (bannerLabelTransform != null)
    {
      Flip(bannerLabelTransform, (targetValue > bannerMirrorPoint));
    }
  }

  /// <summary>
  /// Taking the absolute value first makes repeated calls give the same result instead of toggling
  /// the mirror.
  /// </summary>
  void Flip(Transform t, bool flip)
  {
    Vector3 scale = t.localScale;
    scale.x = Mathf.Abs(scale.x); //make sure positive

    if (flip)
    {
      scale.x = -scale.x;
    }

    t.localScale = scale;
  }

  /// <summary>
  /// A max of zero or less puts the target at the start instead of dividing by zero; the label
  /// shows the raw target, not the fraction.
  /// </summary>
  public void SetTarget(long target, long max)
  {
    float targetNormalized = 0;
    if (max > 0)
    {
      targetNormalized = (float)target / (float)max;
    }

    TargetValue = targetNormalized;

    if (bannerLabel)
    {
      bannerLabel.text = string.Format(bannerLabelFormat, KrakenUtility.FormatDecimal(target, KrakenUtility.NameOfNumber.k_KILO));
    }
  }
}

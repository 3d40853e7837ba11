/*
 * Fades an image between its inspector-set color and a transparent copy, with or without an
 * animation. While faded in, the canvas group takes input and blocks raycasts; faded out, it
 * passes them through.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FadeController : MonoBehaviour {
	public Image image;
	public CanvasGroup canvasGroup;

	private Color fadeColor;
	private Color clearColor;

	public float duration = 0.5f;

	void Awake() {
		fadeColor = image.color;
		// Same color as the inspector value but with alpha 0, used for instant fade-outs.
		clearColor = fadeColor;
		clearColor.a = 0f;
	}

	public void FadeIn(bool animated) {
		canvasGroup.interactable = true;
		canvasGroup.blocksRaycasts = true;
		// Stops any running fade first so an opposite fade already in progress does not keep
		// changing the alpha.
		image.DOKill();
		if (animated) {
			image.DOFade(fadeColor.a, duration).SetEase(Ease.InOutSine);
		} else {
			image.color = fadeColor;
		}
	}

	public void FadeOut(bool animated) {
		canvasGroup.interactable = false;
		canvasGroup.blocksRaycasts = false;
		image.DOKill();
		if (animated) {
			image.DOFade(0f, duration).SetEase(Ease.InOutSine);
		} else {
			image.color = clearColor;
		}
	}
}

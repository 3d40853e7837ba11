/*
 * Extension methods that give UI elements short DOTween feedback: a scale punch for taps, text
 * changes and sprite swaps, and a quick CanvasGroup fade. Each method first finishes or kills
 * earlier tweens on the target, so repeated calls restart from the resting state instead of
 * stacking.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

namespace Kraken.AnimationExtentions {
	
	public static class AnimationExtension {

#region Querying

		public static void AnimateTap(this Transform transform) {
			// Passing true completes running tweens before killing them; the negative amount then
			// makes the punch shrink rather than grow.
			transform.DOKill(true);
			Pop(transform, -0.15f);
		}

#endregion

#region Text

		public static void AnimateTextPop(this TextMeshProUGUI label, string text, float amount = 0.15f) {
			Transform transform = label.transform;
			// Jumps any previous punch to its end so the new pop starts from normal scale.
			transform.DOComplete();

			label.SetText(text);

			Pop(transform, amount);
		}

#endregion

#region Sprites

		public static void AnimateSpritePop(this Image image, Sprite sprite, bool animateNoChange = false) {
			Transform transform = image.transform;
			transform.DOComplete();

			// Unless forced, the pop plays only when the sprite actually changes.
			if (animateNoChange || sprite != image.sprite) {
				image.sprite = sprite;
				Pop(transform, 0.25f);
			}
		}

#endregion

#region Pop

		private static void Pop(Transform transform, float amount) {
			// Punch of 0.25 seconds with 2 vibrations and elasticity 0.2.
			transform.DOPunchScale(new Vector3(amount, amount, 1f), 0.25f, 2, 0.2f);
		}

#endregion

#region Fading

		public static void AnimateFade(this CanvasGroup canvasGroup, float alpha) {
			// Completing first snaps an unfinished fade to its end alpha before the new 0.15
			// second fade starts.
			canvasGroup.DOComplete();
			canvasGroup.DOFade(alpha, 0.15f);
		}

		public static void AnimateFadeIn(this CanvasGroup canvasGroup) {
			AnimateFade(canvasGroup, 1f);
		}

		public static void AnimateFadeOut(this CanvasGroup canvasGroup) {
			AnimateFade(canvasGroup, 0f);
		}
#endregion

	}
	
}

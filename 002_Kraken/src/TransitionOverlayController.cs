using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Exposes transition behaviours for a set of Graphic and gradient components.
/// </summary>
public class TransitionOverlayController : MonoBehaviour {
    private const float offAlpha = 0.0f;
    private const float onAlpha = 1.0f;

    public Graphic[] graphics;
    public ColorGradient[] gradients;

    public float animInDuration;
    public float animOutDuration;

    /// <summary>
    /// Plays a transition on behaviour of the overlay.
    /// Sets or animates the alpha of the graphics and gradients to fade in.
    /// </summary>
    public Sequence TransitionOn(bool immediate) {
        // The immediate path returns null, so callers must handle a null Sequence.
        float animDuration = 0.0f;
        Sequence sequence = null;

        if (immediate) {
            foreach (Graphic graphic in graphics) {
                this.SetGraphicAlpha(graphic, 1.0f);
            }
            foreach (ColorGradient gradient in gradients) {
                this.SetGradientAlpha(gradient, 1.0f);
            }
        }
        else {
            animDuration = animInDuration;
            sequence = DOTween.Sequence();

            foreach (Graphic graphic in graphics) {
                AnimateGraphicAlpha(graphic, offAlpha, onAlpha, animDuration, sequence);
            }
            foreach (ColorGradient gradient in gradients) {
                AnimateGradientAlpha(gradient, offAlpha, onAlpha, animDuration, sequence);
            }
            sequence.Play();
        }

        return sequence;
    }

    /// <summary>
    /// Plays a transition off behaviour of the overlay.
    /// Animates the alpha of the graphics and gradients to fade out.
    /// </summary>
    public Sequence TransitionOff() {
        float animDuration = animOutDuration;
        Sequence sequence = DOTween.Sequence();

        foreach (Graphic graphic in graphics) {
            this.AnimateGraphicAlpha(graphic, onAlpha, offAlpha, animDuration, sequence);
        }

        foreach (ColorGradient gradient in gradients) {
            this.AnimateGradientAlpha(gradient, onAlpha, offAlpha, animDuration, sequence);
        }
        sequence.Play();

        return sequence;
    }

    /// <summary>
    /// Animates a graphic element's alpha from startAlpha to endAlpha over duration
    /// and adds it to the given sequence.
    /// </summary>
    private void AnimateGraphicAlpha(Graphic graphic, float startAlpha, float endAlpha, float duration, Sequence sequence) {
        // The start alpha is snapped first, so a fade always runs from the full start value even
        // if one was interrupted.
        this.SetGraphicAlpha(graphic, startAlpha);
        // All tweens are inserted at time 0, so they run in parallel, and the sequence lasts as
        // long as one fade.
        sequence.Insert(0.0f,  DOTween.ToAlpha(() => graphic.color, x => graphic.color = x, endAlpha, duration));
    }

    private void SetGraphicAlpha(Graphic graphic, float targetAlpha) {
        Color startColor = graphic.color;
        graphic.color = new Color(startColor.r, startColor.g, startColor.b, targetAlpha);
    }

    private void AnimateGradientAlpha(ColorGradient gradient, float startAlpha, float endAlpha,
      float duration, Sequence sequence) {
        this.SetGradientAlpha(gradient, startAlpha);

        // Tweens the top colour's alpha and writes the same alpha to both ends, keeping top and
        // bottom in step.
        sequence.Insert(0.0f, DOTween.To(() => gradient.topColor.a, x => SetGradientAlpha(gradient, x), endAlpha, duration));
    }

    private void SetGradientAlpha(ColorGradient gradient, float targetAlpha) {
        Color topColor = gradient.topColor;
        Color bottomColor = gradient.bottomColor;

        gradient.SetGradient(new Color(topColor.r, topColor.g, topColor.b, targetAlpha),
            new Color(bottomColor.r, bottomColor.g, bottomColor.b, targetAlpha));
    }
}

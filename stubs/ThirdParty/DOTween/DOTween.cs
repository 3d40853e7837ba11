// Stand-in for DOTween's DOTween class: keeps the live tweens and moves them on once a frame from the frame loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
	public enum Ease
	{
		Unset, Linear,
		InSine, OutSine, InOutSine,
		InQuad, OutQuad, InOutQuad,
		InCubic, OutCubic, InOutCubic,
		InQuart, OutQuart, InOutQuart,
		InQuint, OutQuint, InOutQuint,
		InExpo, OutExpo, InOutExpo,
		InCirc, OutCirc, InOutCirc,
		InElastic, OutElastic, InOutElastic,
		InBack, OutBack, InOutBack,
		InBounce, OutBounce, InOutBounce
	}

	public enum PathType { Linear, CatmullRom }

	public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }

	[Flags]
	public enum AxisConstraint { None = 0, X = 2, Y = 4, Z = 8, W = 16 }

	public static class DOTween
	{
		private static readonly List<Tween> tweens = new List<Tween>();
		private static bool hooked;

		public static void Init()
		{
			Hook();
		}

		/// <summary>Kills every tween without calling its callbacks.</summary>
		public static void Clear(bool destroy = false)
		{
			// The destroy argument is ignored, so only the tween list is emptied. In DOTween,
			// setting destroy also destroys its own object and resets its settings to the
			// defaults.
			foreach (Tween t in tweens.ToArray())
			{
				t.active = false;
				t.playing = false;
			}
			tweens.Clear();
		}

		public static Sequence Sequence()
		{
			return new DG.Tweening.Sequence();
		}

		public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			var t = new TweenerCore<float, float, FloatOptions>(getter, setter, endValue, duration);
			t.readStart = () => getter();
			t.evaluate = (a, b, e) => a + (b - a) * e;
			t.distance = (a, b) => Math.Abs(b - a);
			return t;
		}

		public static TweenerCore<Color, Color, ColorOptions> ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			var t = new TweenerCore<Color, Color, ColorOptions>(getter, setter, new Color(0f, 0f, 0f, endValue), duration);
			t.plugOptions.alphaOnly = true;
			t.readStart = () => getter();
			t.evaluate = (a, b, e) => new Color(a.r, a.g, a.b, a.a + (b.a - a.a) * e);
			return t;
		}

		internal static void Add(Tween t)
		{
			Hook();
			tweens.Add(t);
		}

		internal static void Remove(Tween t)
		{
			tweens.Remove(t);
		}

		/// <summary>Kills (or completes) the root tweens of a target; tweens inside a Sequence are left to it.</summary>
		internal static int Kill(object target, bool complete)
		{
			int count = 0;
			foreach (Tween t in tweens.ToArray())
			{
				if (t.active && ReferenceEquals(t.target, target))
				{
					t.DoKill(complete);
					count++;
				}
			}
			return count;
		}

		internal static int Complete(object target)
		{
			int count = 0;
			foreach (Tween t in tweens.ToArray())
			{
				if (t.active && !t.complete && ReferenceEquals(t.target, target))
				{
					t.Goto(t.duration);
					count++;
				}
			}
			return count;
		}

		private static void Hook()
		{
			if (hooked) return;
			hooked = true;
			EngineLoop.OnFrame += Update;
		}

		private static void Update()
		{
			float dt = Time.deltaTime;
			foreach (Tween t in tweens.ToArray())
			{
				if (!t.active || t.isSequenced) continue;
				UnityEngine.Object unityTarget = t.target as UnityEngine.Object;
				if ((object)unityTarget != null && unityTarget == null)
				{
					// The target was destroyed: the tween goes with it.
					t.DoKill(false);
					continue;
				}
				try
				{
					t.Advance(dt);
				}
				catch (Exception e)
				{
					// Like DOTween's safe mode: a tween whose target is gone is killed, not left throwing.
					Debug.LogWarning("DOTween: tween killed after an error in its update: " + e.Message);
					t.DoKill(false);
				}
			}
		}
	}

	internal static class EaseFunctions
	{
		private const float Back = 1.70158f;

		internal static float Evaluate(Ease ease, float t)
		{
			if (t <= 0f) return 0f;
			if (t >= 1f) return 1f;
			switch (ease)
			{
				case Ease.Linear: return t;
				case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
				case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
				case Ease.InOutSine: return -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
				case Ease.InQuad: return In(t, 2);
				case Ease.OutQuad: case Ease.Unset: return Out(t, 2);
				case Ease.InOutQuad: return InOut(t, 2);
				case Ease.InCubic: return In(t, 3);
				case Ease.OutCubic: return Out(t, 3);
				case Ease.InOutCubic: return InOut(t, 3);
				case Ease.InQuart: return In(t, 4);
				case Ease.OutQuart: return Out(t, 4);
				case Ease.InOutQuart: return InOut(t, 4);
				case Ease.InQuint: return In(t, 5);
				case Ease.OutQuint: return Out(t, 5);
				case Ease.InOutQuint: return InOut(t, 5);
				case Ease.InExpo: return (float)Math.Pow(2, 10 * t - 10);
				case Ease.OutExpo: return 1f - (float)Math.Pow(2, -10 * t);
				case Ease.InOutExpo: return t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2f : (2f - (float)Math.Pow(2, -20 * t + 10)) / 2f;
				case Ease.InCirc: return 1f - (float)Math.Sqrt(1 - t * t);
				case Ease.OutCirc: return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
				case Ease.InOutCirc: return t < 0.5f ? (1f - (float)Math.Sqrt(1 - 4 * t * t)) / 2f : ((float)Math.Sqrt(1 - Math.Pow(-2 * t + 2, 2)) + 1f) / 2f;
				case Ease.InElastic: return -(float)(Math.Pow(2, 10 * t - 10) * Math.Sin((10 * t - 10.75) * (2 * Math.PI / 3)));
				case Ease.OutElastic: return (float)(Math.Pow(2, -10 * t) * Math.Sin((10 * t - 0.75) * (2 * Math.PI / 3)) + 1);
				case Ease.InOutElastic:
					return t < 0.5f
						? -(float)(Math.Pow(2, 20 * t - 10) * Math.Sin((20 * t - 11.125) * (2 * Math.PI / 4.5))) / 2f
						: (float)(Math.Pow(2, -20 * t + 10) * Math.Sin((20 * t - 11.125) * (2 * Math.PI / 4.5))) / 2f + 1f;
				case Ease.InBack: return (Back + 1) * t * t * t - Back * t * t;
				case Ease.OutBack: return 1f + (Back + 1) * (t - 1) * (t - 1) * (t - 1) + Back * (t - 1) * (t - 1);
				case Ease.InOutBack:
				{
					float c = Back * 1.525f;
					return t < 0.5f
						? (float)(Math.Pow(2 * t, 2) * ((c + 1) * 2 * t - c)) / 2f
						: (float)(Math.Pow(2 * t - 2, 2) * ((c + 1) * (t * 2 - 2) + c) + 2) / 2f;
				}
				case Ease.InBounce: return 1f - OutBounce(1f - t);
				case Ease.OutBounce: return OutBounce(t);
				case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2 * t)) / 2f : (1f + OutBounce(2 * t - 1)) / 2f;
				default: return t;
			}
		}

		private static float In(float t, int p) { return (float)Math.Pow(t, p); }
		private static float Out(float t, int p) { return 1f - (float)Math.Pow(1 - t, p); }
		private static float InOut(float t, int p) { return t < 0.5f ? (float)(Math.Pow(2, p - 1) * Math.Pow(t, p)) : 1f - (float)Math.Pow(-2 * t + 2, p) / 2f; }

		private static float OutBounce(float t)
		{
			const float n = 7.5625f, d = 2.75f;
			if (t < 1 / d) return n * t * t;
			if (t < 2 / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
			if (t < 2.5 / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
			t -= 2.625f / d;
			return n * t * t + 0.984375f;
		}
	}
}

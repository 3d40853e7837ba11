// Stand-in for DOTween's shortcut extensions (DOLocalMove, DOFade, DOKill...): tweens bound to a Unity object's property.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration)
		{
			return Vector(target, () => target.localPosition, x => target.localPosition = x, endValue, duration);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMoveX(this Transform target, float endValue, float duration)
		{
			return Vector(target, () => target.localPosition, x => target.localPosition = x, new Vector3(endValue, 0f, 0f), duration, true, false, false);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return Vector(target, () => target.localScale, x => target.localScale = x, endValue, duration);
		}

		public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration)
		{
			// Takes the shortest way round from the current angles, like RotateMode.Fast.
			return Vector(target, () => target.localEulerAngles, x => target.localRotation = Quaternion.Euler(x), endValue, duration, true, true, true, true);
		}

		/// <summary>Shakes the scale by punch and settles back where it started; vibrato is the number of swings.</summary>
		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			var t = new TweenerCore<Vector3, Vector3, VectorOptions>(() => target.localScale, x => target.localScale = x, punch, duration);
			t.target = target;
			t.readStart = () => target.localScale;
			t.evaluate = (start, p, e) =>
			{
				float wave = (float)Math.Sin(e * Math.PI * Math.Max(1, vibrato));
				if (wave < 0f) wave *= Mathf.Clamp01(elasticity);
				return start + p * (wave * (1f - e));
			};
			return t;
		}

		public static TweenerCore<Vector3, Path, PathOptions> DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
		{
			return PathTween(target, false, path, duration, pathType, pathMode, resolution);
		}

		public static TweenerCore<Vector3, Path, PathOptions> DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D, int resolution = 10)
		{
			return PathTween(target, true, path, duration, pathType, pathMode, resolution);
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosX(this RectTransform target, float endValue, float duration)
		{
			return Vector2Tween(target, () => target.anchoredPosition, x => target.anchoredPosition = x, new Vector2(endValue, 0f), duration, true, false);
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration)
		{
			return Vector2Tween(target, () => target.anchoredPosition, x => target.anchoredPosition = x, new Vector2(0f, endValue), duration, false, true);
		}

		public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration)
		{
			return Vector2Tween(target, () => target.sizeDelta, x => target.sizeDelta = x, endValue, duration, true, true);
		}

		public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration)
		{
			return Alpha(target, () => target.color, x => target.color = x, endValue, duration);
		}

		public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
		{
			var t = new TweenerCore<Color, Color, ColorOptions>(() => target.color, x => target.color = x, endValue, duration);
			t.target = target;
			t.readStart = () => target.color;
			t.evaluate = (a, b, e) => Color.LerpUnclamped(a, b, e);
			return t;
		}

		public static TweenerCore<Color, Color, ColorOptions> DOFade(this Material target, float endValue, float duration)
		{
			return Alpha(target, () => target.color, x => target.color = x, endValue, duration);
		}

		public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
		{
			var t = DOTween.To(() => target.alpha, x => target.alpha = x, endValue, duration);
			t.target = target;
			return t;
		}

		public static TweenerCore<float, float, FloatOptions> DOValue(this Slider target, float endValue, float duration)
		{
			var t = DOTween.To(() => target.value, x => target.value = x, endValue, duration);
			t.target = target;
			return t;
		}

		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}

		public static int DOKill(this Material target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}

		public static int DOComplete(this Component target)
		{
			return DOTween.Complete(target);
		}

		private static TweenerCore<Color, Color, ColorOptions> Alpha(object target, DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			var t = DOTween.ToAlpha(getter, setter, endValue, duration);
			t.target = target;
			return t;
		}

		/// <summary>A Vector3 tween; axes switched off keep their current value (DOLocalMoveX moves only x).</summary>
		private static TweenerCore<Vector3, Vector3, VectorOptions> Vector(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration,
			bool x = true, bool y = true, bool z = true, bool angles = false)
		{
			var t = new TweenerCore<Vector3, Vector3, VectorOptions>(getter, setter, endValue, duration);
			t.target = target;
			t.readStart = () => getter();
			t.evaluate = (a, b, e) => new Vector3(
				x ? Lerp(a.x, b.x, e, angles) : a.x,
				y ? Lerp(a.y, b.y, e, angles) : a.y,
				z ? Lerp(a.z, b.z, e, angles) : a.z);
			t.distance = (a, b) => new Vector3(x ? b.x - a.x : 0f, y ? b.y - a.y : 0f, z ? b.z - a.z : 0f).magnitude;
			return t;
		}

		private static TweenerCore<Vector2, Vector2, VectorOptions> Vector2Tween(object target, DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration, bool x, bool y)
		{
			var t = new TweenerCore<Vector2, Vector2, VectorOptions>(getter, setter, endValue, duration);
			t.target = target;
			t.readStart = () => getter();
			t.evaluate = (a, b, e) => new Vector2(x ? a.x + (b.x - a.x) * e : a.x, y ? a.y + (b.y - a.y) * e : a.y);
			t.distance = (a, b) => new Vector2(x ? b.x - a.x : 0f, y ? b.y - a.y : 0f).magnitude;
			return t;
		}

		private static float Lerp(float a, float b, float e, bool angles)
		{
			if (angles) b = a + Mathf.DeltaAngle(a, b);
			return a + (b - a) * e;
		}

		/// <summary>
		/// Walks the transform from where it is through the waypoints; with SetLookAt it also turns
		/// to face the way it goes (about z only in the 2D modes).
		/// </summary>
		private static TweenerCore<Vector3, Path, PathOptions> PathTween(Transform target, bool local, Vector3[] waypoints, float duration, PathType pathType, PathMode pathMode, int resolution)
		{
			DOGetter<Vector3> getter = () => local ? target.localPosition : target.position;
			DOSetter<Vector3> setter = v => { if (local) target.localPosition = v; else target.position = v; };
			var path = new Path(pathType, waypoints, resolution);
			var t = new TweenerCore<Vector3, Path, PathOptions>(getter, setter, path, duration);
			t.target = target;
			t.plugOptions.mode = pathMode;
			t.plugOptions.useLocalPosition = local;
			t.readStart = () =>
			{
				path.Build(getter(), t.plugOptions.isClosedPath);
				return path;
			};
			t.distance = (a, b) => b.length;
			// The points come straight from the path, and only the look-ahead turns the transform:
			// the lockPositionAxis and lockRotationAxis set by SetOptions are never read here,
			// unlike DOTween, whose path plugin keeps locked axes where they were.
			t.evaluate = (a, b, e) =>
			{
				int waypoint;
				Vector3 point = b.GetPoint(e, out waypoint);
				if (waypoint != t.waypoint)
				{
					t.waypoint = waypoint;
					if (t.onWaypointChange != null) t.onWaypointChange(waypoint);
				}
				if (t.plugOptions.hasLookAhead)
				{
					int ignored;
					Vector3 ahead = b.GetPoint(Math.Min(1f, e + Math.Max(t.plugOptions.lookAhead, 0.0001f)), out ignored);
					Vector3 dir = ahead - point;
					if (dir.sqrMagnitude > 0f)
					{
						Quaternion rotation = pathMode == PathMode.TopDown2D || pathMode == PathMode.Sidescroller2D
							? Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg)
							: Quaternion.LookRotation(dir);
						if (local) target.localRotation = rotation; else target.rotation = rotation;
					}
				}
				return point;
			};
			return t;
		}
	}
}

// Stand-in for DOTween's TweenExtensions and TweenSettingsExtensions: control (Play, Pause, Kill) and chained settings of tweens and sequences.
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
	public static class TweenExtensions
	{
		public static T Play<T>(this T t) where T : Tween
		{
			if (t.active && !t.complete) t.playing = true;
			return t;
		}

		public static T Pause<T>(this T t) where T : Tween
		{
			t.playing = false;
			return t;
		}

		/// <summary>Jumps to the end, calling OnComplete (and OnKill when it auto-kills).</summary>
		public static void Complete(this Tween t)
		{
			if (t.active && !t.complete) t.Goto(t.duration);
		}

		public static void Kill(this Tween t, bool complete = false)
		{
			t.DoKill(complete);
		}

		public static bool IsPlaying(this Tween t)
		{
			return t.active && t.playing;
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.easeType = ease;
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			if (!t.isSequenced && !t.started) t.delay = delay;
			return t;
		}

		public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween
		{
			if (!t.isSequenced && !t.started) t.isSpeedBased = isSpeedBased;
			return t;
		}

		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onUpdate = action;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}

		public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onKill = action;
			return t;
		}

		public static T OnWaypointChange<T>(this T t, TweenCallback<int> action) where T : Tween
		{
			t.onWaypointChange = action;
			return t;
		}

		public static Sequence Append(this Sequence s, Tween t)
		{
			s.Place(s.Duration, t);
			return s;
		}

		public static Sequence Join(this Sequence s, Tween t)
		{
			s.Place(s.LastInsertTime, t);
			return s;
		}

		public static Sequence Insert(this Sequence s, float atPosition, Tween t)
		{
			s.Place(atPosition, t);
			return s;
		}

		public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
		{
			s.PlaceCallback(s.Duration, callback);
			return s;
		}

		/// <summary>
		/// This stub only stores lockPosition and lockRotation, and PathTween never applies them,
		/// so every axis still moves and turns; in DOTween, locked axes stay fixed while the path
		/// plays.
		/// </summary>
		public static TweenerCore<UnityEngine.Vector3, Path, PathOptions> SetOptions(this TweenerCore<UnityEngine.Vector3, Path, PathOptions> t, bool closePath, AxisConstraint lockPosition = AxisConstraint.None, AxisConstraint lockRotation = AxisConstraint.None)
		{
			t.plugOptions.isClosedPath = closePath;
			t.plugOptions.lockPositionAxis = lockPosition;
			t.plugOptions.lockRotationAxis = lockRotation;
			return t;
		}

		public static TweenerCore<UnityEngine.Vector3, Path, PathOptions> SetLookAt(this TweenerCore<UnityEngine.Vector3, Path, PathOptions> t, float lookAhead)
		{
			t.plugOptions.hasLookAhead = true;
			t.plugOptions.lookAhead = lookAhead;
			return t;
		}
	}
}

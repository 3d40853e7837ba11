// Stand-in for DOTween's Tween, Tweener and TweenerCore: a tween advanced by the frame loop that eases its value and calls its callbacks.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public delegate void TweenCallback<in T>(T value);

	public abstract class Tween
	{
		internal object target;
		internal float duration;
		internal float delay;
		internal float elapsedDelay;
		internal float position;
		internal Ease easeType = Ease.OutQuad;
		internal bool isSpeedBased;
		internal bool autoKill = true;
		internal bool isSequenced;
		internal bool active = true;
		internal bool playing = true;
		internal bool started;
		internal bool complete;
		internal int waypoint = -1;

		internal TweenCallback onStart;
		internal TweenCallback onUpdate;
		internal TweenCallback onComplete;
		internal TweenCallback onKill;
		internal TweenCallback<int> onWaypointChange;

		protected Tween()
		{
			DOTween.Add(this);
		}

		/// <summary>Runs once, when the tween first renders: reads start values, works out speed-based durations.</summary>
		internal virtual void Startup() { }

		/// <summary>Renders the tween at its own elapsed time (0..duration).</summary>
		internal abstract void Render(float time);

		/// <summary>Moves a root tween on by dt seconds, delay first.</summary>
		internal void Advance(float dt)
		{
			if (!active || !playing || complete) return;
			if (elapsedDelay < delay)
			{
				elapsedDelay += dt;
				if (elapsedDelay < delay) return;
				dt = elapsedDelay - delay;
				elapsedDelay = delay;
			}
			Goto(position + dt);
		}

		internal void Goto(float time)
		{
			if (!active) return;
			if (!started)
			{
				started = true;
				Startup();
				if (onStart != null) onStart();
				if (!active) return;
			}
			position = Math.Max(0f, Math.Min(time, duration));
			Render(position);
			if (onUpdate != null) onUpdate();
			if (position >= duration && !complete && active)
			{
				complete = true;
				playing = false;
				if (onComplete != null) onComplete();
				if (autoKill && !isSequenced) DoKill(false);
			}
		}

		internal void DoKill(bool completeFirst)
		{
			if (!active) return;
			if (completeFirst && !complete) Goto(duration);
			if (!active) return;
			active = false;
			playing = false;
			DOTween.Remove(this);
			OnKilled();
			if (onKill != null) onKill();
		}

		internal virtual void OnKilled() { }

		internal static float EasedTime(Ease ease, float time, float duration)
		{
			float t = duration <= 0f ? 1f : time / duration;
			return EaseFunctions.Evaluate(ease, t);
		}
	}

	public abstract class Tweener : Tween
	{
	}
}

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	/// <summary>
	/// Tween of one value: reads the start with the getter when it starts, writes the eased value
	/// through the setter every frame.
	/// </summary>
	public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct, IPlugOptions
	{
		public T2 startValue;
		public T2 endValue;
		public TPlugOptions plugOptions;
		public DOGetter<T1> getter;
		public DOSetter<T1> setter;

		internal Func<T2> readStart;
		internal Func<T2, T2, float, T1> evaluate;
		internal Func<T2, T2, float> distance;

		internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 endValue, float duration)
		{
			this.getter = getter;
			this.setter = setter;
			this.endValue = endValue;
			this.duration = duration;
		}

		internal override void Startup()
		{
			startValue = readStart();
			if (isSpeedBased)
			{
				// With speed-based tweens the duration given is units per second.
				float speed = duration;
				duration = (distance == null || speed <= 0f) ? 0f : distance(startValue, endValue) / speed;
			}
		}

		internal override void Render(float time)
		{
			setter(evaluate(startValue, endValue, EasedTime(easeType, time, duration)));
		}
	}
}

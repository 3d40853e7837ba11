// Stand-in for DOTween's Sequence: nested tweens and callbacks laid out on one timeline and played together.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
	public sealed class Sequence : Tween
	{
		private sealed class Item
		{
			public float at;
			public Tween tween;
			public TweenCallback callback;
			public bool fired;
		}

		private readonly List<Item> items = new List<Item>();
		private float lastInsertTime;

		internal Sequence()
		{
			easeType = Ease.Linear;
		}

		internal void Place(float at, Tween t)
		{
			if (t == null || !t.active || t.isSequenced) return;
			DOTween.Remove(t);
			// The nested tween's delay becomes part of where it sits on the timeline.
			at += t.delay;
			t.delay = t.elapsedDelay = 0f;
			t.isSequenced = true;
			t.autoKill = false;
			t.isSpeedBased = false;
			lastInsertTime = at;
			items.Add(new Item { at = at, tween = t });
			duration = Math.Max(duration, at + t.duration);
		}

		internal void PlaceCallback(float at, TweenCallback callback)
		{
			if (callback == null) return;
			items.Add(new Item { at = at, callback = callback });
			duration = Math.Max(duration, at);
		}

		internal float Duration { get { return duration; } }
		internal float LastInsertTime { get { return lastInsertTime; } }

		internal override void Render(float time)
		{
			float t = duration <= 0f ? 0f : EaseFunctions.Evaluate(easeType, time / duration) * duration;
			foreach (Item item in items.ToArray())
			{
				if (!active) return;
				if (t < item.at) continue;
				if (item.tween != null)
				{
					if (!item.tween.complete) item.tween.Goto(t - item.at);
				}
				else if (!item.fired)
				{
					// Fires each callback only once; DOTween fires it again each time the playhead
					// passes it.
					item.fired = true;
					item.callback();
				}
			}
		}

		internal override void OnKilled()
		{
			foreach (Item item in items)
			{
				if (item.tween != null && item.tween.active)
				{
					item.tween.active = false;
					item.tween.playing = false;
					item.tween.OnKilled();
				}
			}
		}
	}
}

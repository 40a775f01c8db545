// Stand-in for DOTween (DG.Tweening): Tween, Tweener and Sequence with loops, delays, callbacks and kill.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public abstract class Tween
	{
		internal object target, id;
		internal float delay, delayElapsed, elapsed;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal Ease ease = Ease.OutQuad;
		internal TweenCallback onStart, onUpdate, onComplete;
		internal bool active = true, isPlaying = true, isComplete, started, onStartCalled;
		internal Sequence parent;

		/// <summary>Length of one loop, without the delay.</summary>
		internal abstract float LoopDuration { get; }
		/// <summary>Reads the start values when the tween first runs.</summary>
		internal virtual void Startup() { }
		/// <summary>Applies the state at this time within one loop.</summary>
		internal abstract void Render(float local);
		/// <summary>Puts the animated values back to the start.</summary>
		internal abstract void Reset();

		internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : LoopDuration * loops; } }

		internal bool TargetDestroyed {
			get {
				UnityEngine.Object o = target as UnityEngine.Object;
				return target != null && o == null;
			}
		}

		/// <summary>A frame of a top-level tween: the delay runs first, then the tween.</summary>
		internal void Advance(float dt)
		{
			if (delayElapsed < delay) {
				delayElapsed += dt;
				if (delayElapsed < delay) return;
				dt = delayElapsed - delay;
				delayElapsed = delay;
			}
			Goto(elapsed + dt);
		}

		/// <summary>Moves to e seconds (all loops, no delay), firing OnStart, OnUpdate and OnComplete.</summary>
		internal void Goto(float e)
		{
			if (!started) {
				started = true;
				Startup();
			}
			if (!onStartCalled) {
				onStartCalled = true;
				if (onStart != null) onStart();
				if (!active) return;
			}
			float d = LoopDuration, full = FullDuration;
			if (e > full) e = full;
			if (d > 0f) {
				int from = LoopOf(elapsed), to = LoopOf(e);
				for (; from < to; from++) {
					RenderLoop(from, d);
					if (loopType == LoopType.Restart) Reset();
				}
				elapsed = e;
				RenderLoop(to, e - to * d);
			} else {
				elapsed = e;
				Render(0f);
			}
			if (!active) return;
			if (onUpdate != null) onUpdate();
			if (e >= full && !isComplete) {
				isComplete = true;
				if (onComplete != null) onComplete();
				if (parent == null) DoKill(false);
			}
		}

		int LoopOf(float e)
		{
			int k = (int)(e / LoopDuration);
			return loops > 0 && k >= loops ? loops - 1 : k;
		}

		void RenderLoop(int k, float local)
		{
			Render(loopType == LoopType.Yoyo && k % 2 == 1 ? LoopDuration - local : local);
		}

		internal void DoComplete()
		{
			if (!active || isComplete || loops < 0) return;
			delayElapsed = delay;
			Goto(FullDuration);
		}

		internal void DoKill(bool complete)
		{
			if (!active) return;
			if (complete) DoComplete();
			if (!active) return;
			active = false;
			DOTween.Remove(this);
			Killed();
		}

		internal virtual void Killed() { }

		internal void DoRewind(bool includeDelay)
		{
			isPlaying = false;
			isComplete = false;
			onStartCalled = false;
			elapsed = 0f;
			if (includeDelay) delayElapsed = 0f;
			if (started) Reset();
		}
	}

	public abstract class Tweener : Tween
	{
		public abstract Tweener ChangeValues(object newStartValue, object newEndValue, float newDuration = -1f);
		public abstract Tweener ChangeEndValue(object newEndValue, bool snapStartValue = false);
		internal abstract void DoFrom();
	}

	/// <summary>A tween of one value of type T between a start (read when it starts) and an end.</summary>
	internal sealed class TweenerCore<T> : Tweener
	{
		readonly DOGetter<T> getter;
		readonly DOSetter<T> setter;
		readonly Func<T, T, float, T> lerp;
		T start, end;
		float duration;
		/// <summary>False where the lerp itself brings the value home (punches).</summary>
		internal bool exactEnd = true;

		internal TweenerCore(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
		{
			this.target = target;
			this.getter = getter;
			this.setter = setter;
			this.end = endValue;
			this.duration = duration;
			this.lerp = lerp;
		}

		internal override float LoopDuration { get { return duration; } }

		internal override void Startup()
		{
			if (!TargetDestroyed) start = getter();
		}

		internal override void Render(float local)
		{
			if (TargetDestroyed) return;
			float t = duration > 0f ? local / duration : 1f;
			if (t >= 1f) setter(exactEnd ? end : lerp(start, end, 1f));
			else setter(lerp(start, end, DOTween.EaseValue(ease, t)));
		}

		internal override void Reset()
		{
			Render(0f);
		}

		public override Tweener ChangeValues(object newStartValue, object newEndValue, float newDuration = -1f)
		{
			start = (T)newStartValue;
			end = (T)newEndValue;
			if (newDuration > 0f) duration = newDuration;
			started = true;
			elapsed = 0f;
			isComplete = false;
			return this;
		}

		public override Tweener ChangeEndValue(object newEndValue, bool snapStartValue = false)
		{
			end = (T)newEndValue;
			if (snapStartValue) {
				start = getter();
				started = true;
			}
			elapsed = 0f;
			isComplete = false;
			return this;
		}

		internal override void DoFrom()
		{
			T from = end;
			end = getter();
			start = from;
			started = true;
			setter(start);
		}
	}

	public sealed class Sequence : Tween
	{
		struct Item
		{
			public float time;
			public Tween tween;
			public TweenCallback callback;
		}

		readonly List<Item> items = new List<Item>();
		float length, lastLocal = -1f;

		internal Sequence() { }

		internal override float LoopDuration { get { return length; } }

		public Sequence Append(Tween t)
		{
			return Insert(length, t);
		}

		public Sequence Insert(float atPosition, Tween t)
		{
			DOTween.Remove(t);
			t.parent = this;
			items.Add(new Item { time = atPosition, tween = t });
			// In this stub a nested tween's own delay is not added to its position and never runs,
			// since the sequence moves it with Goto, which skips the delay. DOTween instead shifts
			// the tween's position by that delay.
			length = Mathf.Max(length, atPosition + t.FullDuration);
			return this;
		}

		public Sequence AppendInterval(float interval)
		{
			length += interval;
			return this;
		}

		public Sequence AppendCallback(TweenCallback callback)
		{
			items.Add(new Item { time = length, callback = callback });
			return this;
		}

		internal override void Render(float local)
		{
			float last = lastLocal;
			lastLocal = local;
			foreach (Item item in items.ToArray()) {
				if (!active) return;
				Tween c = item.tween;
				if (c == null) {
					if (item.time > last && item.time <= local && item.callback != null) item.callback();
					continue;
				}
				if (!c.active) continue;
				float cl = local - item.time, full = c.FullDuration;
				if (cl < 0f) {
					if (c.started && c.elapsed > 0f) {
						c.elapsed = 0f;
						c.isComplete = false;
						c.Reset();
					}
					continue;
				}
				if (cl > full) cl = full;
				if (c.isComplete && cl >= full) continue;
				if (cl < c.elapsed) c.isComplete = false;
				c.Goto(cl);
			}
		}

		internal override void Reset()
		{
			for (int i = items.Count - 1; i >= 0; i--) {
				Tween c = items[i].tween;
				if (c == null) continue;
				c.elapsed = 0f;
				c.isComplete = false;
				c.onStartCalled = false;
				if (c.started) c.Reset();
			}
			lastLocal = -1f;
		}

		internal override void Killed()
		{
			foreach (Item item in items) {
				if (item.tween != null) item.tween.active = false;
			}
		}
	}
}

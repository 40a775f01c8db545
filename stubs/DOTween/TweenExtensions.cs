// Stand-in for DOTween (DG.Tweening): the settings, callbacks and controls of a tween.
using UnityEngine;

namespace DG.Tweening
{
	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.ease = ease;
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			t.delay = delay;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops) where T : Tween
		{
			return t.SetLoops(loops, LoopType.Restart);
		}

		/// <summary>loops -1 loops forever (never completes).</summary>
		public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
		{
			t.loops = loops == 0 ? 1 : loops;
			t.loopType = loopType;
			return t;
		}

		public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onStart = action;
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

		/// <summary>The target jumps to the given value now and tweens back to where it was.</summary>
		public static T From<T>(this T t) where T : Tweener
		{
			t.DoFrom();
			return t;
		}
	}

	public static class TweenExtensions
	{
		public static T Play<T>(this T t) where T : Tween
		{
			if (t.active) t.isPlaying = true;
			return t;
		}

		public static T Pause<T>(this T t) where T : Tween
		{
			t.isPlaying = false;
			return t;
		}

		public static void Kill(this Tween t, bool complete = false)
		{
			t.DoKill(complete);
		}

		/// <summary>Back to the start, paused.</summary>
		public static void Rewind(this Tween t, bool includeDelay = true)
		{
			if (t.active) t.DoRewind(includeDelay);
		}

		public static bool IsPlaying(this Tween t)
		{
			return t.active && t.isPlaying && !t.isComplete;
		}

		public static bool IsComplete(this Tween t)
		{
			return t.isComplete;
		}

		/// <summary>Yielded in a coroutine: waits until the tween completes or is killed.</summary>
		public static CustomYieldInstruction WaitForCompletion(this Tween t)
		{
			return new TweenWait(t, false);
		}

		/// <summary>Yielded in a coroutine: waits until the tween is killed.</summary>
		public static CustomYieldInstruction WaitForKill(this Tween t)
		{
			return new TweenWait(t, true);
		}

		sealed class TweenWait : CustomYieldInstruction
		{
			readonly Tween t;
			readonly bool untilKill;

			public TweenWait(Tween t, bool untilKill)
			{
				this.t = t;
				this.untilKill = untilKill;
			}

			public override bool keepWaiting { get { return t.active && (untilKill || !t.isComplete); } }
		}
	}
}

// Stand-in for DOTween (DG.Tweening): tweens and sequences driven by game time each frame (UnityEngine.Engine.OnFrame).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	public enum Ease { Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, OutQuart, InOutQuart, InExpo, InBack, OutBack, InOutBack, OutElastic }
	public enum LoopType { Restart, Yoyo }
	public enum RotateMode { Fast, FastBeyond360 }
	public enum PathType { Linear, CatmullRom }
	public enum PathMode { Ignore, TopDown2D }
	public enum LogBehaviour { Verbose }

	public static class DOTween
	{
		public static float defaultEaseOvershootOrAmplitude = 1.70158f;

		static readonly List<Tween> tweens = new List<Tween>();

		/// <summary>
		/// Tweens start advancing only once DOTween is first used, because that first use hooks
		/// Update to Engine.OnFrame; the real library runs its tweens from a component of its own.
		/// </summary>
		static DOTween()
		{
			Engine.OnFrame += Update;
		}

		/// <summary>
		/// Empty here: all three arguments are ignored. Update always catches errors whatever
		/// useSafeMode says, and nothing is recycled, since each tween is a new object.
		/// </summary>
		public static void Init(bool recycleAllByDefault, bool useSafeMode, LogBehaviour logBehaviour) { }

		public static Sequence Sequence()
		{
			return Add(new Sequence());
		}

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return Make(null, getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t);
		}

		public static Tweener To(DOGetter<RectOffset> getter, DOSetter<RectOffset> setter, RectOffset endValue, float duration)
		{
			return Make(null, () => { RectOffset r = getter(); return new RectOffset(r.left, r.right, r.top, r.bottom); }, setter, endValue, duration,
				(a, b, t) => new RectOffset(Mathf.RoundToInt(a.left + (b.left - a.left) * t), Mathf.RoundToInt(a.right + (b.right - a.right) * t),
					Mathf.RoundToInt(a.top + (b.top - a.top) * t), Mathf.RoundToInt(a.bottom + (b.bottom - a.bottom) * t)));
		}

		/// <summary>Kills the running tweens whose target or id is targetOrId (or the tween itself); returns their count.</summary>
		public static int Kill(object targetOrId, bool complete = false)
		{
			int n = 0;
			foreach (Tween t in tweens.ToArray()) {
				if (t.active && Matches(t, targetOrId)) {
					t.DoKill(complete);
					n++;
				}
			}
			return n;
		}

		public static bool IsTweening(object targetOrId)
		{
			foreach (Tween t in tweens) {
				if (t.active && !t.isComplete && Matches(t, targetOrId)) return true;
			}
			return false;
		}

		/// <summary>Completes the running tweens of a target (OnComplete fires); returns their count.</summary>
		internal static int Complete(object target)
		{
			int n = 0;
			foreach (Tween t in tweens.ToArray()) {
				if (t.active && Matches(t, target)) {
					t.DoComplete();
					n++;
				}
			}
			return n;
		}

		static bool Matches(Tween t, object o)
		{
			return o != null && (ReferenceEquals(t, o) || ReferenceEquals(t.target, o) || Equals(t.id, o));
		}

		internal static T Add<T>(T t) where T : Tween
		{
			tweens.Add(t);
			return t;
		}

		internal static void Remove(Tween t)
		{
			tweens.Remove(t);
		}

		internal static Tweener Make<T>(object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
		{
			return Add(new TweenerCore<T>(target, getter, setter, endValue, duration, lerp));
		}

		/// <summary>One frame: each running top-level tween advances by Time.deltaTime.</summary>
		static void Update()
		{
			float dt = Time.deltaTime;
			foreach (Tween t in tweens.ToArray()) {
				if (!t.active || !t.isPlaying || t.isComplete) continue;
				UnityEngine.Object o = t.target as UnityEngine.Object;
				if (t.target != null && o == null) {
					// the target was destroyed: the tween just ends
					t.DoKill(false);
					continue;
				}
				try {
					t.Advance(dt);
				} catch (Exception e) {
					Debug.LogWarning("DOTween: a tween was killed after an error in it or its callbacks: " + e);
					t.DoKill(false);
				}
			}
		}

		/// <summary>
		/// The Back eases always use the global defaultEaseOvershootOrAmplitude here, while DOTween
		/// also lets a single tween set its own overshoot through SetEase.
		/// </summary>
		internal static float EaseValue(Ease ease, float t)
		{
			float s = defaultEaseOvershootOrAmplitude;
			const float PI = (float)Math.PI;
			switch (ease) {
			case Ease.Linear: return t;
			case Ease.InSine: return 1f - Mathf.Cos(t * PI / 2f);
			case Ease.OutSine: return Mathf.Sin(t * PI / 2f);
			case Ease.InOutSine: return -(Mathf.Cos(PI * t) - 1f) / 2f;
			case Ease.InQuad: return t * t;
			case Ease.OutQuad: return t * (2f - t);
			case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
			case Ease.OutQuart: return 1f - Mathf.Pow(1f - t, 4f);
			case Ease.InOutQuart: return t < 0.5f ? 8f * Mathf.Pow(t, 4f) : 1f - 8f * Mathf.Pow(1f - t, 4f);
			case Ease.InExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
			case Ease.InBack: return t * t * ((s + 1f) * t - s);
			case Ease.OutBack: t -= 1f; return t * t * ((s + 1f) * t + s) + 1f;
			case Ease.InOutBack:
				s *= 1.525f;
				t *= 2f;
				if (t < 1f) return 0.5f * (t * t * ((s + 1f) * t - s));
				t -= 2f;
				return 0.5f * (t * t * ((s + 1f) * t + s) + 2f);
			case Ease.OutElastic:
				if (t <= 0f || t >= 1f) return t;
				return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t * 10f - 0.75f) * (2f * PI / 3f)) + 1f;
			}
			return t;
		}
	}
}

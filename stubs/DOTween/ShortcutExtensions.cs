// Stand-in for DOTween (DG.Tweening): the DO* shortcut extension methods on engine and UI objects.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		static float LerpF(float a, float b, float t) { return a + (b - a) * t; }
		static Vector2 LerpV2(Vector2 a, Vector2 b, float t) { return new Vector2(LerpF(a.x, b.x, t), LerpF(a.y, b.y, t)); }
		static Vector3 LerpV3(Vector3 a, Vector3 b, float t) { return new Vector3(LerpF(a.x, b.x, t), LerpF(a.y, b.y, t), LerpF(a.z, b.z, t)); }
		static Color LerpC(Color a, Color b, float t) { return new Color(LerpF(a.r, b.r, t), LerpF(a.g, b.g, t), LerpF(a.b, b.b, t), LerpF(a.a, b.a, t)); }
		static float Snap(float v, bool snapping) { return snapping ? Mathf.Round(v) : v; }
		static Vector2 Snap(Vector2 v, bool snapping) { return snapping ? new Vector2(Mathf.Round(v.x), Mathf.Round(v.y)) : v; }

		/// <summary>Goes out by punch and back, vibrato half-waves fading to rest (elasticity is approximated).</summary>
		static float Wave(float t, int vibrato)
		{
			return Mathf.Sin(t * Mathf.PI * Mathf.Max(1, vibrato)) * (1f - t);
		}

		// Component (any target)
		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}

		public static int DOComplete(this Component target)
		{
			return DOTween.Complete(target);
		}

		// Transform
		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return DOTween.Make(target, () => target.localScale, v => target.localScale = v, endValue, duration, LerpV3);
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
		}

		public static Tweener DOScaleY(this Transform target, float endValue, float duration)
		{
			return DOTween.Make(target, () => target.localScale.y, v => { Vector3 s = target.localScale; s.y = v; target.localScale = s; }, endValue, duration, LerpF);
		}

		public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return DOTween.Make(target, () => target.position.x, v => { Vector3 p = target.position; p.x = Snap(v, snapping); target.position = p; }, endValue, duration, LerpF);
		}

		/// <summary>Moves by byValue, adding its steps to the position so other moves blend with it.</summary>
		public static Tweener DOBlendableMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
		{
			// snapping is never read here, unlike DOTween, which rounds the moved position when it
			// is set.
			Vector3 moved = new Vector3(0f, 0f, 0f);
			return DOTween.Make(target, () => moved, v => {
				Vector3 p = target.position;
				target.position = new Vector3(p.x + v.x - moved.x, p.y + v.y - moved.y, p.z + v.z - moved.z);
				moved = v;
			}, byValue, duration, LerpV3);
		}

		/// <summary>Euler angles are interpolated as given, so FastBeyond360 turns past 360.</summary>
		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			// mode is never read, so Fast also interpolates the raw angles. Going from a y of 350
			// to 10 sweeps 340 degrees backwards, where DOTween's Fast turns the 20 degrees across
			// 0.
			return DOTween.Make(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, LerpV3);
		}

		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			// elasticity is never read here, unlike DOTween, where it sets how far the punch
			// swings back past the start; vibrato only sets the number of half-waves.
			TweenerCore<Vector3> t = (TweenerCore<Vector3>)DOTween.Make(target, () => target.localScale, v => target.localScale = v, punch, duration,
				(s, p, x) => LerpV3(s, new Vector3(s.x + p.x, s.y + p.y, s.z + p.z), Wave(x, vibrato)));
			t.exactEnd = false;
			return t;
		}

		/// <summary>Moves the position from where it is through the waypoints (Catmull-Rom or straight segments).</summary>
		public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Ignore, int resolution = 10, Color? gizmoColor = null)
		{
			Vector3 end = path.Length > 0 ? path[path.Length - 1] : target.position;
			return DOTween.Make(target, () => target.position, v => target.position = v, end, duration, (s, e, x) => PathPoint(s, path, pathType, x));
		}

		static Vector3 PathPoint(Vector3 start, Vector3[] path, PathType type, float t)
		{
			if (path.Length == 0) return start;
			Vector3[] p = new Vector3[path.Length + 1];
			p[0] = start;
			path.CopyTo(p, 1);
			int segs = p.Length - 1;
			// Each segment gets an equal share of the time whatever its length, so the speed
			// changes from one segment to the next, while DOTween moves along a path at even speed
			// by length. With two segments, t 0.75 gives f 1.5, i 1 and u 0.5, which is halfway
			// along the second segment.
			float f = Mathf.Clamp01(t) * segs;
			int i = Mathf.Min((int)f, segs - 1);
			float u = f - i;
			if (type == PathType.Linear) return LerpV3(p[i], p[i + 1], u);
			Vector3 p0 = p[Mathf.Max(i - 1, 0)], p1 = p[i], p2 = p[i + 1], p3 = p[Mathf.Min(i + 2, segs)];
			return new Vector3(CatmullRom(p0.x, p1.x, p2.x, p3.x, u), CatmullRom(p0.y, p1.y, p2.y, p3.y, u), CatmullRom(p0.z, p1.z, p2.z, p3.z, u));
		}

		static float CatmullRom(float p0, float p1, float p2, float p3, float u)
		{
			return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u * u + (3f * p1 - p0 - 3f * p2 + p3) * u * u * u);
		}

		// RectTransform
		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return DOTween.Make(target, () => target.anchoredPosition, v => target.anchoredPosition = Snap(v, snapping), endValue, duration, LerpV2);
		}

		public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			return DOTween.Make(target, () => target.anchoredPosition.x, v => target.anchoredPosition = new Vector2(Snap(v, snapping), target.anchoredPosition.y), endValue, duration, LerpF);
		}

		public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			return DOTween.Make(target, () => target.anchoredPosition.y, v => target.anchoredPosition = new Vector2(target.anchoredPosition.x, Snap(v, snapping)), endValue, duration, LerpF);
		}

		public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return DOTween.Make(target, () => target.anchorMax, v => target.anchorMax = Snap(v, snapping), endValue, duration, LerpV2);
		}

		public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return DOTween.Make(target, () => target.anchorMin, v => target.anchorMin = Snap(v, snapping), endValue, duration, LerpV2);
		}

		public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return DOTween.Make(target, () => target.sizeDelta, v => target.sizeDelta = Snap(v, snapping), endValue, duration, LerpV2);
		}

		public static Tweener DOPunchAnchorPos(this RectTransform target, Vector2 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
		{
			// elasticity is ignored here, as in DOPunchScale.
			TweenerCore<Vector2> t = (TweenerCore<Vector2>)DOTween.Make(target, () => target.anchoredPosition, v => target.anchoredPosition = Snap(v, snapping), punch, duration,
				(s, p, x) => LerpV2(s, new Vector2(s.x + p.x, s.y + p.y), Wave(x, vibrato)));
			t.exactEnd = false;
			return t;
		}

		// CanvasGroup, Image, LayoutElement, Material, ScrollRect
		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return DOTween.Make(target, () => target.alpha, v => target.alpha = v, endValue, duration, LerpF);
		}

		public static Tweener DOFade(this Image target, float endValue, float duration)
		{
			return DOTween.Make(target, () => target.color.a, v => { Color c = target.color; c.a = v; target.color = c; }, endValue, duration, LerpF);
		}

		public static Tweener DOColor(this Image target, Color endValue, float duration)
		{
			return DOTween.Make(target, () => target.color, v => target.color = v, endValue, duration, LerpC);
		}

		public static Tweener DOPreferredSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
		{
			return DOTween.Make(target, () => new Vector2(target.preferredWidth, target.preferredHeight),
				v => { v = Snap(v, snapping); target.preferredWidth = v.x; target.preferredHeight = v.y; }, endValue, duration, LerpV2);
		}

		public static Tweener DOFlexibleSize(this LayoutElement target, Vector2 endValue, float duration, bool snapping = false)
		{
			return DOTween.Make(target, () => new Vector2(target.flexibleWidth, target.flexibleHeight),
				v => { v = Snap(v, snapping); target.flexibleWidth = v.x; target.flexibleHeight = v.y; }, endValue, duration, LerpV2);
		}

		public static int DOKill(this Material target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}

		public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
		{
			return DOTween.Make(target, () => target.GetFloat(property), v => target.SetFloat(property, v), endValue, duration, LerpF);
		}

		public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
		{
			return DOTween.Make(target, () => target.verticalNormalizedPosition, v => target.verticalNormalizedPosition = Snap(v, snapping), endValue, duration, LerpF);
		}
	}
}

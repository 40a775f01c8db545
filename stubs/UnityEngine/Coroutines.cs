// Stand-in for UnityEngine (engine core): coroutines and yield instructions, run in the frame loop on game time.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Coroutines run on a stack of enumerators: StartCoroutine steps a routine at once to its
	/// first yield, and a yielded enumerator is pushed and stepped in that same call.
	/// RunCoroutines, in either the normal or the end-of-frame pass, resumes those whose wait (next
	/// frame, game time, another coroutine, an operation) Ready finds over. An exception is logged
	/// and ends only that coroutine.
	/// </summary>
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>A yield that waits while keepWaiting is true (checked once a frame).</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return !m_Predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal float m_Progress;
		internal bool m_Done;
		public bool isDone { get { return m_Done; } }
		public float progress { get { return m_Progress; } }
		public bool allowSceneActivation { get; set; } = true;
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Root;
		internal string m_Method;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;
		internal int m_ResumeFrame;
		internal float m_ResumeTime;
		internal bool m_EndOfFrame;
		internal Coroutine m_WaitCoroutine;
		internal AsyncOperation m_WaitOperation;
		internal Coroutine() { }
	}

	public static partial class Engine
	{
		internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static bool s_InEndOfFrame;

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null) return null;
			if (owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy || !owner.m_GameObject.IsLive)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { m_Owner = owner, m_Root = routine, m_Method = method };
			c.m_Stack.Push(routine);
			s_Coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine, string method, Coroutine which)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Owner != owner || c.m_Done) continue;
				if (routine != null && c.m_Root != routine) continue;
				if (method != null && c.m_Method != method) continue;
				if (which != null && c != which) continue;
				Finish(c);
			}
		}

		static void Finish(Coroutine c)
		{
			c.m_Done = true;
			c.m_Stack.Clear();
			s_Coroutines.Remove(c);
		}

		static bool Ready(Coroutine c)
		{
			if (c.m_EndOfFrame != s_InEndOfFrame) return false;
			if (Time.frameCount < c.m_ResumeFrame) return false;
			if (c.m_ResumeTime > 0f && Time.time < c.m_ResumeTime - 1e-5f) return false;
			if (c.m_WaitCoroutine != null && !c.m_WaitCoroutine.m_Done) return false;
			if (c.m_WaitOperation != null && !c.m_WaitOperation.isDone) return false;
			return true;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			s_InEndOfFrame = endOfFrame;
			foreach (Coroutine c in s_Coroutines.ToArray())
				if (!c.m_Done && Ready(c)) Advance(c);
			s_InEndOfFrame = false;
		}

		static void Advance(Coroutine c)
		{
			c.m_ResumeTime = 0f;
			c.m_EndOfFrame = false;
			c.m_WaitCoroutine = null;
			c.m_WaitOperation = null;
			while (!c.m_Done)
			{
				IEnumerator top = c.m_Stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(c);
					return;
				}
				if (c.m_Done) return;
				if (!more)
				{
					c.m_Stack.Pop();
					if (c.m_Stack.Count == 0) { Finish(c); return; }
					continue;
				}
				object y = top.Current;
				IEnumerator nested = y as IEnumerator;
				if (nested != null) { c.m_Stack.Push(nested); continue; }
				Coroutine other = y as Coroutine;
				if (other != null && other.m_Done) continue;
				c.m_ResumeFrame = Time.frameCount + 1;
				WaitForSeconds ws = y as WaitForSeconds;
				if (ws != null) c.m_ResumeTime = Time.time + ws.m_Seconds;
				else if (y is WaitForEndOfFrame)
				{
					c.m_EndOfFrame = true;
					c.m_ResumeFrame = s_InEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
				}
				else if (other != null) c.m_WaitCoroutine = other;
				else if (y is AsyncOperation) c.m_WaitOperation = (AsyncOperation)y;
				return;
			}
		}
	}
}

// Stand-in for UnityEngine.Events (engine core): UnityAction delegates and UnityEvent listener lists: the runtime listeners and
// the persistent ones that a scene or prefab holds (UnityEditor.Events.UnityEventTools adds those, as the inspector does).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
	public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

	[Serializable]
	public abstract class UnityEventBase
	{
		readonly List<Delegate> listeners = new List<Delegate>();
		// The scene's or prefab's listeners: Instantiate copies them with their target mapped to the copy, and
		// RemoveAllListeners leaves them, as Unity does.
		readonly List<PersistentCall> persistentCalls = new List<PersistentCall>();

		[Serializable]
		sealed class PersistentCall
		{
			public Object target;
			public MethodInfo method;
			public object[] arguments;
		}

		internal void AddPersistentCall(Delegate call, object[] arguments)
		{
			persistentCalls.Add(new PersistentCall { target = (Object)call.Target, method = call.Method, arguments = arguments });
		}

		// The persistent listeners run first, each with its own arguments; one whose target is destroyed is skipped.
		protected void InvokePersistent()
		{
			foreach (var call in persistentCalls.ToArray())
				if (call.target != null)
				{
					try { call.method.Invoke(call.target, call.arguments); }
					catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
				}
		}

		protected void AddCall(Delegate call)
		{
			if (call != null)
				listeners.Add(call);
		}

		// Removes every registration of that target and method, as Unity does.
		protected void RemoveCall(Delegate call)
		{
			listeners.RemoveAll(l => l.Equals(call));
		}

		public void RemoveAllListeners()
		{
			listeners.Clear();
		}

		// A snapshot: listeners added or removed while invoking take effect from the next Invoke.
		// A listener whose target is a destroyed engine object is skipped, as Unity does.
		protected List<Delegate> Calls()
		{
			var calls = new List<Delegate>(listeners.Count);
			foreach (var l in listeners)
			{
				var obj = l.Target as Object;
				if (l.Target == null || !(l.Target is Object) || obj != null)
					calls.Add(l);
			}
			return calls;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddCall(call); }
		public void RemoveListener(UnityAction call) { RemoveCall(call); }

		public void Invoke()
		{
			InvokePersistent();
			foreach (var call in Calls())
				((UnityAction)call)();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }
		public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }

		public void Invoke(T0 arg0)
		{
			InvokePersistent();
			foreach (var call in Calls())
				((UnityAction<T0>)call)(arg0);
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { RemoveCall(call); }

		public void Invoke(T0 arg0, T1 arg1)
		{
			InvokePersistent();
			foreach (var call in Calls())
				((UnityAction<T0, T1>)call)(arg0, arg1);
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2> call) { AddCall(call); }

		public void Invoke(T0 arg0, T1 arg1, T2 arg2)
		{
			InvokePersistent();
			foreach (var call in Calls())
				((UnityAction<T0, T1, T2>)call)(arg0, arg1, arg2);
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1, T2, T3> call) { AddCall(call); }

		public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3)
		{
			InvokePersistent();
			foreach (var call in Calls())
				((UnityAction<T0, T1, T2, T3>)call)(arg0, arg1, arg2, arg3);
		}
	}
}

namespace UnityEditor.Events
{
	using UnityEngine.Events;

	// The editor's tool that puts a persistent listener on an event, as the inspector does in a scene or prefab (the
	// player's scene declarations and the prefab table use it). The listener's target is the delegate's object.
	public static class UnityEventTools
	{
		public static void AddPersistentListener(UnityEvent unityEvent, UnityAction call)
		{
			unityEvent.AddPersistentCall(call, new object[0]);
		}

		public static void AddFloatPersistentListener(UnityEventBase unityEvent, UnityAction<float> call, float argument)
		{
			unityEvent.AddPersistentCall(call, new object[] { argument });
		}

		public static void AddIntPersistentListener(UnityEventBase unityEvent, UnityAction<int> call, int argument)
		{
			unityEvent.AddPersistentCall(call, new object[] { argument });
		}
	}
}

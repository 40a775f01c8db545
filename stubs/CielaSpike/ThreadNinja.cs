// Stand-in for Thread Ninja (CielaSpike): coroutines whose parts run on a worker thread or back on the frame loop.
using System;
using System.Collections;
using UnityEngine;

namespace CielaSpike
{
	public static class Ninja
	{
		/// <summary>Yielded on a worker: the routine goes on in the next frame's coroutine step.</summary>
		public static readonly object JumpToUnity = new object();
		/// <summary>Yielded on the frame loop: the routine goes on on a worker thread.</summary>
		public static readonly object JumpBack = new object();
	}

	public enum TaskState { Init, Running, Done, Error }

	/// <summary>Drives the routine; it is itself the coroutine that the MonoBehaviour runs.</summary>
	public class Task : IEnumerator
	{
		readonly IEnumerator routine;
		System.Threading.Tasks.Task worker;
		bool routineEnded;
		TaskState endState;
		object current;

		public TaskState State { get; private set; }
		public Exception Exception { get; private set; }

		internal Task(IEnumerator routine)
		{
			this.routine = routine;
			State = TaskState.Init;
		}

		public object Current { get { return current; } }

		public bool MoveNext()
		{
			if (State == TaskState.Init) {
				State = TaskState.Running;
				StartWorker();
				current = null;
				return true;
			}
			current = null;
			if (worker != null) {
				// the next frame's step waits for the worker part, so the frames see it finished
				worker.Wait();
				worker = null;
				if (routineEnded) {
					State = endState;
					return false;
				}
			}
			if (State != TaskState.Running) return false;
			// on the frame loop until the routine ends or jumps back
			while (Step()) {
				object y = routine.Current;
				if (y == Ninja.JumpToUnity) continue;
				if (y == Ninja.JumpBack) {
					StartWorker();
					return true;
				}
				current = y;
				return true;
			}
			State = endState;
			return false;
		}

		void StartWorker()
		{
			worker = System.Threading.Tasks.Task.Run(() => {
				while (Step()) {
					if (routine.Current == Ninja.JumpToUnity) return;
				}
			});
		}

		/// <summary>One MoveNext of the routine; false when it has ended (State follows on the frame loop).</summary>
		bool Step()
		{
			try {
				if (routine.MoveNext()) return true;
				endState = TaskState.Done;
			} catch (Exception e) {
				Exception = e;
				endState = TaskState.Error;
				Debug.LogError("Thread Ninja task failed: " + e);
			}
			routineEnded = true;
			return false;
		}

		public void Reset() { }

		/// <summary>Yield on StartCoroutine(task.Wait()) to wait until the task has ended.</summary>
		public IEnumerator Wait()
		{
			while (State == TaskState.Init || State == TaskState.Running) {
				yield return null;
			}
		}
	}

	public static class ThreadNinjaMonoBehaviourExtensions
	{
		/// <summary>Starts the routine on a worker thread, driven by a coroutine of behaviour.</summary>
		public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine, out Task task)
		{
			task = new Task(routine);
			return behaviour.StartCoroutine(task);
		}
	}
}

/*
 * A generic UnityEvent subclass whose listeners receive one argument of type T.
 */
using UnityEngine;
using UnityEngine.Events;

using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic{
	public class WorkEvent<T> : UnityEvent<T>{}
}

using System;

namespace DriftwoodIsland
{
	/// <summary>
	/// An item that can sit in a binary heap: it compares with its kind and keeps its own index
	/// in the heap.
	/// </summary>
	public interface IHeapItem<T> : IComparable<T>
	{
		int HeapIndex { get; set; }
	}
}

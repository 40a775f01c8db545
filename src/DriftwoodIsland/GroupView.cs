using UnityEngine;
using DriftwoodIsland.Data;
using OblaVan;

namespace DriftwoodIsland
{
	/// <summary>
	/// A view that shows a group of models inside its container; the subclass keeps the group
	/// (RehabView pages through it with a NavigatableGroup).
	/// </summary>
	public class GroupView<T> : BasicView where T : Base
	{
		[SerializeField] protected RectTransform containerTransform;

		public virtual void Load()
		{
			Init();
		}
	}
}

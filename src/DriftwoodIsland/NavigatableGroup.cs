using System.Collections.Generic;
using DriftwoodIsland.Data;

namespace DriftwoodIsland
{
	/// <summary>
	/// A group with a cursor on its visible models, moved left and right in a ring. The visible
	/// models keep the order of the group, and the cursor stays on its model when others come and
	/// go; when its model leaves, the next one takes its place. A model inserted at the cursor
	/// becomes the current one.
	/// </summary>
	public class NavigatableGroup<T> : Group<T> where T : class
	{
		public GroupChangeEvent<T> OnSelected = new GroupChangeEvent<T>();

		int currentIndex;
		T inserted;

		public int CurrentIndex {
			get { return currentIndex; }
		}

		public T CurrentModel {
			get { return Get(currentIndex); }
		}

		/// <summary>
		/// Wraps an index into the ring: with 3 models, 3 gives 0 and -1 gives 2.
		/// </summary>
		public int CalculateIndex(int index)
		{
			if (Count == 0) {
				return 0;
			}
			index %= Count;
			return index < 0 ? index + Count : index;
		}

		public void Select(T model)
		{
			if (model == null || !_visibleModels.Contains(model)) {
				return;
			}
			currentIndex = _visibleModels.IndexOf(model);
			OnSelected.Invoke(model);
		}

		public void NavigateLeft()
		{
			Navigate(-1);
		}

		public void NavigateRight()
		{
			Navigate(1);
		}

		void Navigate(int step)
		{
			if (Count == 0) {
				return;
			}
			currentIndex = CalculateIndex(currentIndex + step);
			OnSelected.Invoke(CurrentModel);
		}

		public new void Insert(T model, int index)
		{
			// Only an insert at the cursor takes it over; the cursor follows its model otherwise.
			inserted = (Count > 0 && index == currentIndex) ? model : null;
			base.Insert(model, index);
			inserted = null;
		}

		protected override void ApplyChanges(GroupChange<T> groupChange)
		{
			T previous = Get(currentIndex);

			base.ApplyChanges(groupChange);

			// The visible models follow the order of all models.
			List<T> ordered = new List<T>();
			foreach (T model in _allModels) {
				if (_visibleModels.Contains(model) && !ordered.Contains(model)) {
					ordered.Add(model);
				}
			}
			_visibleModels = ordered;

			T target = (inserted != null && _visibleModels.Contains(inserted)) ? inserted : previous;
			if (target != null && _visibleModels.Contains(target)) {
				currentIndex = _visibleModels.IndexOf(target);
			} else {
				currentIndex = CalculateIndex(currentIndex);
			}
		}
	}
}

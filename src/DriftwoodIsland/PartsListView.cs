using UnityEngine.UI;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
	/// <summary>
	/// The mech parts the player holds, shown once the world uses parts. Tapping a part opens its
	/// info popup, where it can be bought.
	/// </summary>
	public class PartsListView : BasicGroupView<Part, PartView>
	{
		protected override bool CreationChecker(Part model)
		{
			return base.CreationChecker(model) && Collection.GameData.World.UseParts;
		}

		protected override bool VisibiltyChecker(Part model)
		{
			return !model.IsLocked();
		}

		public override void Add(Part model)
		{
			bool isNew = !modelToViewDictionary.ContainsKey(model);
			base.Add(model);
			if (!isNew) {
				return;
			}
			Button button = Get(model).GetComponent<Button>();
			if (button != null) {
				// A pooled view may come back with the listener of its former part.
				button.onClick.RemoveAllListeners();
				button.onClick.AddListener(() => model.ShowInfo());
			}
		}
	}
}

using DriftwoodIsland.Data;
using OblaVan;

namespace DriftwoodIsland
{
	/// <summary>
	/// A group view whose selection the subclass may take over: PeopleView answers its current
	/// card and person from its own navigation.
	/// </summary>
	public class SelectableGroupView<T, U> : BasicGroupView<T, U> where T : Base where U : ContainerView<T>
	{
		public new virtual T CurrentModel {
			get { return currentModel; }
		}
	}
}

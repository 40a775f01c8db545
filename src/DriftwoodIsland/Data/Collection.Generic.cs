using System.Collections.Generic;
using System.Linq;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Typed lookups over the non-generic ones in Collection.cs.
	/// </summary>
	public partial class Collection
	{
		/// <summary>
		/// The object with this id if it is a T; null when the id is null, empty, unknown or
		/// names an object of another type.
		/// </summary>
		public static T GetObject<T>(string id) where T : Base
		{
			return GetObject(id) as T;
		}

		/// <summary>
		/// The group's objects that are a T, in group order (a mech is in the "person" group, so
		/// GetGroup&lt;Person&gt;("person") includes it). A new list; null for an unknown group.
		/// </summary>
		public static List<T> GetGroup<T>(string id) where T : Base
		{
			List<Base> group = GetGroup(id);
			if (group == null)
			{
				return null;
			}
			return group.OfType<T>().ToList();
		}

		/// <summary>
		/// The object selected in the group (SetSelected) if it is a T; null when nothing is
		/// selected.
		/// </summary>
		public static T GetSelected<T>(string groupId) where T : Base
		{
			Base selected = null;
			GameData.Selected.TryGetValue(groupId, out selected);
			return selected as T;
		}
	}
}

/*
 * Refreshes a mech card after recalculating the mech.
 */
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
	public class PersonMechView : PersonView
	{
		public override void Refresh () {
			if (model == null)
				return;
			var mech = model as Mech;

			// Calculate runs before the base refresh, so the base refresh runs after the
			// recalculation.
			mech.Calculate();

			base.Refresh ();
		}
	}
}

/*
 * Shows an energy modifier as a signed change. Refresh uses its Current when nonzero, else its
 * Max, else 0, and then lets ChangableStatView apply the sign styling and text.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
namespace DriftwoodIsland
{
	public class EnergyModifierStatView : ChangableStatView
	{
		protected EnergyModifier energyModifier;

		public EnergyModifier EnergyModifier
		{
			set
			{
				energyModifier = value;
				Refresh();
			}
		}

		public override void Refresh()
		{
			if(energyModifier.Current != 0)
			{
				change = energyModifier.Current;
			}
			else if(energyModifier.Max != 0)
			{
				change = energyModifier.Max;
			}
			else
			{
				change = 0;
			}

			base.Refresh();
		}
	}
}

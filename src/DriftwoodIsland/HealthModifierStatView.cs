/*
 * Shows a health modifier as a signed change. Refresh uses its Current when nonzero, else its Max,
 * else 0, and then lets ChangableStatView apply the sign styling and text.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
namespace DriftwoodIsland
{
	public class HealthModifierStatView : ChangableStatView
	{
		protected HealthModifier healthModifier;

		public HealthModifier HealthModifier
		{
			set
			{
				healthModifier = value;
				Refresh();
			}
		}

		public override void Refresh()
		{
			if(healthModifier.Current != 0)
			{
				change = healthModifier.Current;
			}
			else if(healthModifier.Max != 0)
			{
				change = healthModifier.Max;
			}
			else
			{
				change = 0;
			}

			base.Refresh();
		}
	}
}

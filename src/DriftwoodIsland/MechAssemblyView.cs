/*
 * A labor entry for a mech, whose Refresh only switches the selection visuals. It skips
 * LaborView.Refresh, so slot views, stats and the animator are not updated here. EnterMech and
 * ExitMech find the mech whose id is the labor id without "labor_", move the assigned people in or
 * out, and then refresh the labor view.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using TMPro;

// Namespace
namespace DriftwoodIsland
{
	public class MechAssemblyView : LaborView
	{
		#region Renderer

		public override void Refresh()
		{
			if (selected == true)
			{
				iconShadowActive.enabled = true;
				iconShadowNormal.enabled = false;

				if (backSelected.gameObject.activeSelf == false)
					backSelected.gameObject.SetActive(true);

				if (backNormal.gameObject.activeSelf == true)
					backNormal.gameObject.SetActive(false);
			}
			else
			{
				iconShadowActive.enabled = false;
				iconShadowNormal.enabled = true;

				if (backSelected.gameObject.activeSelf == true)
					backSelected.gameObject.SetActive(false);

				if (backNormal.gameObject.activeSelf == false)
					backNormal.gameObject.SetActive(true);
			}
		}

		#endregion

		#region CallBacks

		private void EnterMech()
		{
			// For example, a labor id "labor_x" looks up the mech "x". The people list is copied
			// with ToList before it is passed to Enter.
			Mech mech = Collection.GetObject<Mech>(Model.Id.Replace("labor_", string.Empty));

			if (mech != null)
			{
				mech.Enter(Model.Assignment.People.ToList());
			}

			Game.LaborView.Refresh();
		}

		private void ExitMech()
		{
			Mech mech = Collection.GetObject<Mech>(Model.Id.Replace("labor_", string.Empty));

			if (mech != null)
			{
				mech.Exit();
			}

			Game.LaborView.Refresh();
		}

		#endregion
	}
}

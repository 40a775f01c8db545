/*
 * Popup tied to a reward bottle; its click handler plays the bottle's video and then closes the
 * popup through navigation.
 */
using UnityEngine;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland
{
	public class BottlePopupView : PopupView
	{
		RewardBottle bottle;
		public RewardBottle Bottle
		{
			get{return bottle;}
			set{bottle = value;}
		}

		public void OnClick()
		{
			bottle.PlayVideo();
			OnClose ();
			return;
		}
	}
}

/*
 * A base view for side-panel locations that sizes its icons to their sprites' native sizes when
 * the model changes. On refresh it swaps the normal and selected backgrounds to match the
 * selection. It also shows or hides the people indicator, with separate rules for Labor models and
 * other locations.
 */
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland.Data;
using TMPro;
using DriftwoodIsland.Logic;

// Namespace
namespace DriftwoodIsland
{
	public class SideLocationView<T> : DialLocationView<T> where T : Location
	{
		#region Inspector
		[SerializeField]
		protected Image iconShadowActive;
		[SerializeField]
		protected Image iconShadowNormal;
		[SerializeField]
		protected RectTransform backNormal;
		[SerializeField]
		protected RectTransform backSelected;
		[SerializeField]
		protected Image groupIconImage;
		#endregion

		#region Rendering

		public override void OnModelChange()
		{
			base.OnModelChange();

			// This runs after base.OnModelChange, so the sprites it sizes from are the ones set
			// for the new model.
			DisplayUtil.SetNativeSizeFromSprite(icon, icon.sprite);
			DisplayUtil.SetNativeSizeFromSprite(iconShadowActive, iconShadowActive.sprite);
			DisplayUtil.SetNativeSizeFromSprite(iconShadowNormal, iconShadowNormal.sprite);

			// The group icon is optional, so it is resized only when assigned.
			if (groupIconImage != null)
				DisplayUtil.SetNativeSizeFromSprite(groupIconImage, groupIconImage.sprite);
		}

		public override void Refresh()
		{
			base.Refresh();

			if (selected == true)
			{
				if (backNormal.gameObject.activeSelf == true)
					backNormal.gameObject.SetActive(false);

				if (backSelected.gameObject.activeSelf == false)
					backSelected.gameObject.SetActive(true);
			}
			else
			{
				if (backNormal.gameObject.activeSelf == false)
					backNormal.gameObject.SetActive(true);

				if (backSelected.gameObject.activeSelf == true)
					backSelected.gameObject.SetActive(false);
			}

			// A non-Labor location shows people when it is occupied. This method never switches
			// the indicator on for a Labor model and only hides it when no one is assigned.
			if (model.IsOccupied() == true && model is Labor == false && people.gameObject.activeSelf == false)
			{
				people.gameObject.SetActive(true);
			}
			else if (people.gameObject.activeSelf == true && model is Labor == true && (model.Assignment == null || model.Assignment.People == null || model.Assignment.People.Count == 0))
			{
				people.gameObject.SetActive(false);
			}
			else if (people.gameObject.activeSelf == true && model is Labor == false && model.IsOccupied() == false)
			{
				people.gameObject.SetActive(false);
			}
		}

		#endregion
	}
}

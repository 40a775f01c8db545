/*
 * Popup describing a part or resource, with a buy button when the shop has a price for it. Setting
 * Target triggers Refresh, which rebuilds the cost, joins the price tags into the button label,
 * and fills in the title, description and icon. OnBuy pays through the shop manager. When the
 * payment succeeds, it refreshes the build view and navigates back, which ends up removing the
 * popup.
 */
using System.Collections.Generic;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	public class PartPopupView : PopupView
	{
		[SerializeField] protected TextMeshProUGUI titleText;
		[SerializeField] protected TextMeshProUGUI descriptionText;
		[SerializeField] protected Image image;
		[SerializeField] protected Button buyButton;
		[SerializeField] protected TextMeshProUGUI buyText;

		protected CostGain costGain;
		protected Base target;
		
		
		public Base Target
		{
			get { return target; }
			set
			{
				target = value;
				// Assigning a target is enough to redraw; PopupManagerView depends on this after
				// spawning.
				Refresh ();
			}
		}


		public void OnBuy ()
		{
			if (ShopManager.instance.TryToPay (costGain, null, null))
			{
				Game.BuildView.Refresh ();
				Game.Navigation.Back (this.gameObject);
			}
		}

		public override void Refresh() 
		{
			base.Refresh();
			
			Clear ();

			// A null cost hides the buy button, but the text fields and icon are still filled.
			costGain = ShopManager.instance.GetCostGainForObject (target);
			if(costGain != null)
			{
			    buyButton.gameObject.SetActive(true);
                string str = string.Empty;
				List<ShopManager.PriceTag> priceTags = ShopManager.instance.GetPriceTags (costGain);
                foreach(ShopManager.PriceTag tag in priceTags)
                {
					// Each tag's text is appended with no separator between tags.
					str += DisplayUtil.ToString (tag, true, true, false);
                }
                buyText.text = str;
			}
			else
			{
				buyButton.gameObject.SetActive(false);
			}
			
			string titleStr = string.Empty;
			string descriptionStr = string.Empty;
			
			// A target that is neither a Part nor a Resource gets an empty title and description
			// but still gets an icon.
			if(target is Part)
			{
				Part part = target as Part;
				
				titleStr = part.DescriptionInfo.Title;
				descriptionStr = part.DescriptionInfo.Description;
			}
			else if(target is Resource)
			{
				Resource resourcePart = target as Resource;
				
				titleStr = resourcePart.DescriptionInfo.Title;
				descriptionStr = resourcePart.DescriptionInfo.Description;
			}
			
			titleText.text = titleStr;
			descriptionText.text = descriptionStr;
			image.sprite = Collection.GetIcon<Base>(target);
		}
	}
}

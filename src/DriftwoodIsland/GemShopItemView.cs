/*
 * Shows one gem pack in the shop. Refresh picks the pack's icon and localized title from the item
 * id, using the first pack's look for null or unknown ids. OnEnable fills the store price once
 * after the game is ready, and Clear resets that so a reused view fetches it again. Clicks are
 * limited to one purchase attempt per second.
 */
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	public class GemShopItemView : ShopItemView<ShopItem>
	{
		/// <summary>
		/// Starts at creation time, so a click within the first second after the view is created is
		/// ignored.
		/// </summary>
		private DateTime lastClicked = DateTime.Now;

		[SerializeField]
		[Space]
		private TextMeshProUGUI priceText;

		[SerializeField]
		private TextMeshProUGUI resourceText;

		[SerializeField]
		private TextMeshProUGUI titleText;

		[SerializeField]
		private Image icon;

		private bool isPriceTextSet;

		public override void Refresh()
		{
			base.Refresh();
			// Shows the gain amount followed by the diamond sprite tag.
			resourceText.text = $"{CostGain.gainValue} <i><b><sprite name=\"icons_diamond\"></i></b>";
			string id = model.Id;
			if (id != null)
			{
				switch (id)
				{
				case "gem_shop_item_1":
					icon.sprite = Collection.GetIcon("gems_handful");
					titleText.text = Localization.Get(190);
					break;
				case "gem_shop_item_2":
					icon.sprite = Collection.GetIcon("gems_bag");
					titleText.text = Localization.Get(191);
					break;
				case "gem_shop_item_3":
					icon.sprite = Collection.GetIcon("gems_sack");
					titleText.text = Localization.Get(192);
					break;
				case "gem_shop_item_4":
					icon.sprite = Collection.GetIcon("gems_bucket");
					titleText.text = Localization.Get(193);
					break;
				case "gem_shop_item_5":
					icon.sprite = Collection.GetIcon("gems_box");
					titleText.text = Localization.Get(194);
					break;
				case "gem_shop_item_6":
					icon.sprite = Collection.GetIcon("gems_chest");
					titleText.text = Localization.Get(195);
					break;
				case "gem_shop_item_7":
					icon.sprite = Collection.GetIcon("gems_safe");
					titleText.text = Localization.Get(196);
					break;
				default:
					icon.sprite = Collection.GetIcon("gems_handful");
					titleText.text = Localization.Get(190);
					break;
				}
			}
			else
			{
				icon.sprite = Collection.GetIcon("gems_handful");
				titleText.text = Localization.Get(190);
			}
			// Resizes the icon to the chosen sprite, because the pack sprites can differ in size.
			DisplayUtil.SetNativeSizeFromSprite(icon, icon.sprite);
		}

		public void OnBuyClick()
		{
			// A second click at 0.4 s after the last accepted one is dropped, while one at 1.2 s
			// goes through and restarts the window.
			if (DateTime.Now - lastClicked > TimeSpan.FromSeconds(1.0))
			{
				lastClicked = DateTime.Now;
				ShopManager.instance.TryToPay(CostGain, null, null);
			}
		}

		protected override void OnEnable()
		{
			if (!Game.IsReady)
			{
				return;
			}
			// Only the first successful lookup sets the price, so later enables keep the stored
			// text without calling billing again.
			if (!isPriceTextSet)
			{
				if (BillingManager.instance.IsInitialized && CostGain != null)
				{
					BillingProduct productWithSku = BillingManager.instance.GetProductWithSku(CostGain.sku);
					if (productWithSku != null && productWithSku.product != null)
					{
						decimal localizedPrice = productWithSku.product.metadata.localizedPrice;
						string isoCurrencyCode = productWithSku.product.metadata.isoCurrencyCode;
						// The amount and the currency code are joined with a space and
						// upper-cased.
						string text = $"{localizedPrice} {isoCurrencyCode}".ToUpper();
						if (!string.IsNullOrEmpty(text))
						{
							priceText.text = text;
							isPriceTextSet = true;
						}
						// Leaves without the fallback text once a product was found.
						return;
					}
				}
				if (!isPriceTextSet)
				{
					// Fallback label used when billing is not initialized, there is no cost data,
					// or the SKU has no product.
					priceText.text = Localization.Get(206);
				}
			}
		}

		public override void Clear()
		{
			// Resetting the flag makes the next OnEnable fetch the price again for whatever item
			// is bound next.
			isPriceTextSet = false;
			costGain = null;
			model = null;
			base.Clear();
		}
	}
}

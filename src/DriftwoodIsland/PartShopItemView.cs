/*
 * Shows a part reward as a count and an icon, with the icon taken from the object that the gain id
 * points to.
 */
using DriftwoodIsland.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DriftwoodIsland
{
	public class PartShopItemView : ShopItemView<ShopItem>
	{
		[SerializeField]
		protected TextMeshProUGUI priceText;

		[SerializeField]
		protected Image icon;

		public override void Refresh()
		{
			base.Refresh();
			priceText.text = $"{costGain.gainValue}x";
			Base @object = Collection.GetObject<Base>(costGain.gainId);
			icon.sprite = Collection.GetIcon(@object);
			// Draws the sprite at twice its pixel size, so a 40x30 sprite gets an 80x60 rect.
			icon.rectTransform.sizeDelta = new Vector2(icon.sprite.rect.width * 2f, icon.sprite.rect.height * 2f);
		}
	}
}

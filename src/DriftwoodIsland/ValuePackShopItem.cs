/*
 * Shows one value pack in the shop: UpdateContent stores the data and copies its title,
 * description, price and discount text into the labels. The buy and more-info clicks raise onBuy
 * or onMore with that data and do nothing until UpdateContent has been called.
 */
using UnityEngine;
using DriftwoodIsland.Logic;
using UnityEngine.UI;
using DriftwoodIsland.Data;
using PathologicalGames;

namespace DriftwoodIsland
{
	public class ValuePackShopItem : MonoBehaviour
	{
		[Header("Buy Button")]
		[SerializeField]
		private Button buyButton;

		[SerializeField]
		private Sprite buttonDiscountPrice;

		[SerializeField]
		private Sprite buttonFullPrice;

		[SerializeField]
		private TMPro.TextMeshProUGUI buyButtonText;

		[SerializeField]
		private TMPro.TextMeshProUGUI buyButtonOffText;

		[Header("Info")]
		[SerializeField]
		private TMPro.TextMeshProUGUI bundleTitleText;

		[SerializeField]
		private TMPro.TextMeshProUGUI bundleDescriptionText;

		public ValuePackEvent onBuy = new ValuePackEvent ();

		public ValuePackEvent onMore = new ValuePackEvent ();

		public virtual void UpdateContent(ValuePackData data) {
			this._data = data;
            this.bundleDescriptionText.text = this._data.BundleDescription;
            this.bundleTitleText.text = this._data.BundleTitle;

            // A discount pack shows the discount label and the discount button sprite;
            // overrideSprite leaves the image's base sprite untouched, so switching back only
            // changes the override.
            var isDiscount = data.settings.isDiscount;
            this.buyButtonText.text = data.Price;

            this.buyButtonOffText.text = this._data.Discount;
            this.buyButtonOffText.gameObject.SetActive (isDiscount);
            this.buyButton.image.overrideSprite = isDiscount ? this.buttonDiscountPrice : this.buttonFullPrice;
		}

		public ValuePackData _data;

		public void OnBuyClick() {
            if (this._data != null) {
                this.onBuy.Invoke(this._data);
            }
		}

        public void OnMoreClick() {
            if (this._data != null) {
                this.onMore.Invoke(this._data);
            }
        }

        public virtual void PlayButtonClickSound() {
            AudioController.Play("button_click");
        }
	}
}

/*
 * Shows one resource pack in the shop. Refresh builds a fresh cost/gain pair from the model, has
 * ShopManager size the gain and price it, then fills the title, price and amount labels and the
 * store icon. Update watches the amount of the item being paid with and refreshes when it changes,
 * so the labels follow the player's balance. OnEnable refreshes again once a first Refresh has
 * happened. OnBuyClick pays and grants the pack, or hands a shortfall to the missing-resources
 * flow, which calls OnBuyClick again.
 */
using System;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using PathologicalGames;

namespace DriftwoodIsland
{
    public class ResourceShopItemView : ShopItemView<ShopItem>
    {
        [SerializeField]
        private TextMeshProUGUI titleText;

        [SerializeField]
        private TextMeshProUGUI priceText;

        [SerializeField]
        private TextMeshProUGUI resourceText;

        [SerializeField]
        private Image icon;

        private ShopCostGain shopCostGain = null;

        /// <summary>
        /// Starts at float.MinValue so that the first Update with any real amount differs and
        /// triggers a Refresh.
        /// </summary>
        private float cachedCurrentResource = float.MinValue;

        protected override void OnEnable()
        {
            base.OnEnable();

            // shopCostGain is set only by Refresh, so a view that was never refreshed, or was
            // cleared, is not refreshed when it is enabled.
            if (shopCostGain != null && Game.IsReady)
                Refresh();
        }

        public override void Refresh()
        {
            base.Refresh();

            shopCostGain = new ShopCostGain(model, null);

            if (shopCostGain == null)
                return;

            // The gain is set first because CalculateCost prices the gain modifier that this call
            // produces.
            shopCostGain.GainItemModifier = ShopManager.instance.CalculateRefill(shopCostGain, 0.2f);
            shopCostGain.CostItemModifier = ShopManager.instance.CalculateCost(shopCostGain.GainItemModifier);

            titleText.text = string.Format("{0} {1}", Localization.Get(206), Localization.Get(shopCostGain.GainItemModifier.Item.DescriptionInfo.TitleId)).ToUpper();

            foreach (ShopManager.PriceTag priceTag in ShopManager.instance.GetPriceTags(CostGain))
                priceText.text = string.Format("{0}<i><b><sprite name=\"{1}\"></i></b>", Mathf.CeilToInt(Mathf.Abs(shopCostGain.CostItemModifier.Current)), priceTag.icon.name);

            // Amounts show as the ceiling of the absolute value, so a gain of 12.4 reads 13.
            resourceText.text = string.Format("{0} <i><b><sprite name=\"{1}\"></i></b>", Mathf.CeilToInt(Mathf.Abs(shopCostGain.GainItemModifier.Current)), Collection.GetIcon(Collection.GetObject<Base>(CostGain.gainId)).name);

            // Only the six listed resource ids swap the large icon; any other id keeps whatever
            // sprite the view already had.
            switch (CostGain.gainId)
            {
                case "resource_food":
                    icon.sprite = Collection.GetIcon("store_food");
                    break;
                case "resource_wood":
                    icon.sprite = Collection.GetIcon("store_wood");
                    break;
                case "resource_stone":
                    icon.sprite = Collection.GetIcon("store_stone");
                    break;
                case "resource_rope":
                    icon.sprite = Collection.GetIcon("store_rope");
                    break;
                case "resource_metal":
                    icon.sprite = Collection.GetIcon("store_metal");
                    break;
                case "resource_coal":
                    icon.sprite = Collection.GetIcon("store_coal");
                    break;
            }

            // Resizes the image to the pixel size of the chosen sprite.
            icon.SetNativeSize();
        }

        public void OnBuyClick()
        {
            if (ShopManager.instance.CanPay(shopCostGain.CostItemModifier))
            {
                ShopManager.instance.TryToPay(shopCostGain.CostItemModifier, "Buy resources with gems", costGain.ShopItem.Id);
                // After payment, the gain amount is granted through the item's Change with the Buy
                // change type.
                shopCostGain.GainItemModifier.Item.Change(shopCostGain.GainItemModifier.Add(), ResourceChangeType.Buy);

                if (CostGain.GainItemModifier.Item.IsLocked())
                    CostGain.GainItemModifier.Item.Unlock();

                // The analytics values are cast to int, which truncates, unlike the labels, which
                // round up: a cost of 12.7 shows as 13 but is reported as 12.
                int cost = (int)CostGain.CostItemModifier.Current;
                int gain = (int)CostGain.GainItemModifier.Current;

                AnalyticsManager.EconomyTransaction("Buy Resource", string.Format("{0} {1}, {2} {3} ", cost, CostGain.CostItemModifier.Item.Id, gain, costGain.GainItemModifier.Item.Id), cost, "Shop Screen - Resources section");

                Game.ResourcesView.Refresh();
            }
            else
            {
                // When the balance is short, the missing-resources flow is shown with this method
                // as its callback, so the buy is tried again after the player covers the gap.
                MissingInfo missingInfo = MissingManager.instance.Buy(shopCostGain);
                missingInfo.callback = OnBuyClick;

                MissingView.instance.Show(missingInfo);
            }
        }

        void Update()
        {
            if (CostGain == null)
                return;

            if (CostGain.CostItemModifier == null)
                return;

            if (CostGain.CostItemModifier.Item == null)
                return;

            if (CostGain.CostItemModifier.Item.Amount == null)
                return;

            // Mathf.Approximately ignores tiny float differences; a real change reruns
            // CalculateRefill and CalculateCost against the new balance.
            if (!Mathf.Approximately(CostGain.CostItemModifier.Item.Amount.Current, cachedCurrentResource))
            {
                cachedCurrentResource = CostGain.CostItemModifier.Item.Amount.Current;
                Refresh();
            }
        }

        public override void Clear()
        {
            // Both cost/gain references are dropped, so CostGain is rebuilt from the model on its
            // next use, and OnEnable skips its refresh until Refresh runs again.
            shopCostGain = null;
            costGain = null;

            base.Clear();
        }
    }
}

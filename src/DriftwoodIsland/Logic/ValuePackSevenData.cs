/*
 * A bundle that grants gems according to a shop item's gain settings. Init loads the saved state
 * and looks up the shop item and its ShopCostGain. OnPurchase marks the pack bought, saves,
 * credits the gain to the gem resource, and toasts the amount.
 */
using System;
using UnityEngine;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
    [Serializable]
    public class ValuePackSevenData : ValuePackData
    {
        public string shopItemId;
        [HideInInspector]
        public ShopCostGain shopCostGain;

        public override string BundleTitle
        {
            get
            {
                return $"{Localization.Get(120)} {Localization.Get(BUNDLE_TRANSLATION_ID)}";
            }
        }
        public override string BundleDescription
        {
            get
            {
                return Localization.Get(658);
            }
        }

        public override void Init()
        {
            Load();

            ShopItem shopItem = ShopManager.instance.Get(shopItemId);
            // OnPurchase reads shopCostGain without looking it up again, so Init must run first.
            shopCostGain = ShopManager.instance.Get(shopItem);
        }

        public override void OnPurchase()
        {
            Game.ResourcesView.Refresh();

            settings.isBought = true;
            settings.isDiscount = false;

            Save();

            Resource gemResource = Collection.GetObject<Resource>("resource_gem");
            gemResource.Change(shopCostGain.GainItemModifier.Add(), ResourceChangeType.Buy, "ValuePack purchase", null);

            // The gain is cut to an int for display, so 150.7 shows as 150.
            string toastStr = string.Format(Localization.Get(212), ((int)shopCostGain.GainItemModifier.Current));
            ToastView.AddToastMessage(toastStr, 2.5f);

            // Play collect audio
            AudioController.Play("reward_collect");
        }
    }
}

/*
 * A bundle that unlocks one character and two Forage items, taken from getHatId and getToolId.
 * Init loads the saved state and resolves them in order. OnPurchase resolves any that are still
 * missing, unlocks all three, refreshes the people and forage views, marks the pack bought, saves,
 * and toasts the titles. GetPrice and the Load and Save overrides follow the same steps as the
 * base class.
 */
using System;
using UnityEngine;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
    [Serializable]
    public class ValuePackFourData : ValuePackData
    {
        [SerializeField]
        private string getCharacterId;
        [SerializeField]
        private string getHatId;
        [SerializeField]
        private string getToolId;

        public Person person;
        public Forage toolOneForage;
        public Forage toolTwoForage;

        public override string BundleTitle => person != null && person.DescriptionInfo != null && person.DescriptionInfo.Title != null ? $"{person.DescriptionInfo.Title} {Localization.Get(BUNDLE_TRANSLATION_ID)}" : $"{Localization.Get(BUNDLE_TRANSLATION_ID)}";
        public override string BundleDescription
        {
            get
            {
                return Localization.Get(592);
            }
        }

        public override void Init()
        {
            Load();

            // A null or unsealed result ends Init early, so the later fields stay null until
            // OnPurchase fills them.
            person = Collection.GetObject<Person>(getCharacterId);
            if (person == null || !person.IsSealed())
                return;

            toolOneForage = Collection.GetObject<Forage>(getHatId);
            if (toolOneForage == null || !toolOneForage.IsSealed())
                return;

            toolTwoForage = Collection.GetObject<Forage>(getToolId);
            if (toolTwoForage == null || !toolTwoForage.IsSealed())
                return;
        }

        public override void OnPurchase()
        {
            if (person == null)
                person = Collection.GetObject<Person>(getCharacterId);

            person.Unlock();

            if (toolOneForage == null)
                toolOneForage = Collection.GetObject<Forage>(getHatId);

            toolOneForage.Unlock();

            if (toolTwoForage == null)
                toolTwoForage = Collection.GetObject<Forage>(getToolId);

            toolTwoForage.Unlock();

            Game.PeopleView.Refresh();
            Game.ForageView.Refresh();

            // WriteSettings stores isBought, while the cleared isDiscount stays on this object
            // only.
            settings.isBought = true;
            settings.isDiscount = false;

            Save();

            // Add toast message for notification
            string toastStr = string.Format(Localization.Get(581), "<font=\"pf_tempesta_seven_bold\">" + person.DescriptionInfo.Title + "</font>", toolOneForage.DescriptionInfo.Title, toolTwoForage.DescriptionInfo.Title );
            // Key 581 receives the bold character title, then the titles of toolOneForage and
            // toolTwoForage.
            ToastView.AddToastMessage(toastStr, 2.5f);

            // Play collect audio
            AudioController.Play("reward_collect");
        }

        /// <summary>
        /// Performs the same lookup as the base Price getter, but keeps the text in a local instead
        /// of _price. hasPrice is only ever set to true.
        /// </summary>
        public string GetPrice()
        {
            string price = null;

            // The SKU follows isDiscount, so storeSKU "pack_a" with isDiscount set asks for
            // "pack_a.discount".
            string sku = settings.isDiscount ? string.Format("{0}.discount", storeSKU) : storeSKU;
            BillingProduct billableProductInfo = BillingManager.instance.GetProductWithSku(sku);
            // The fallback text of key 206 stays when no billing product is found.
            price = Localization.Get(206);
            if (billableProductInfo != null && billableProductInfo.product != null)
            {
                decimal billablePrice = billableProductInfo.product.metadata.localizedPrice;
                string billableSymbol = billableProductInfo.product.metadata.isoCurrencyCode;
                price = string.Format("{0} {1}", billablePrice, billableSymbol).ToUpper();
                hasPrice = true;
            }

            return price;
        }

        public override void Load()
        {
            settings.ReadSettings(name);
            settings.duration = TimeSpan.FromSeconds(discountDuration);
            // The discount ends discountDuration seconds after the stored start, or after the
            // current time if no start was saved.
            settings.end = settings.start + settings.duration;

            ValuePackManager.instance.UpdateSettings(this);
        }

        public override void Save()
        {
            settings.WriteSettings();
        }
    }
}

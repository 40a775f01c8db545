/*
 * Holds one store bundle's SKUs, localized price and discount text, and its saved purchase state
 * in a ValuePackSettings struct. Subclasses supply the title, description, Init and OnPurchase.
 * Their Init calls Load, which reads the saved state, derives the discount end time and hands the
 * pack to ValuePackManager. Because settings is a struct held in a field, calls made on it change
 * this pack's own copy in place.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
    [Serializable]
    public class ValuePackData
    {
        /// <summary>
        /// Localization key appended after the item title in the subclasses' BundleTitle values.
        /// </summary>
        protected const int BUNDLE_TRANSLATION_ID = 345;

        [HideInInspector]
        public ValuePackSettings settings;

        [SerializeField]
        protected string storeSKU;

        public int discountDuration;
        public int normalDuration;

        [SerializeField]
        protected string name = string.Empty;

        [SerializeField]
        private string _discount;

        public bool hasPrice;
        protected string _price;

        public Sprite buttonSprite;

        [HideInInspector]
        public ValuePackShopItem shopItem;

        [HideInInspector]
        public ValuePackContent content;

        public ValuePackShopItem shopItemPrefab;

        public ValuePackContent contentPrefab;

        public List<string> SkuList
        {
            // For example, storeSKU "pack_a" gives "pack_a" and "pack_a.discount".
            get { return new List<string>() { storeSKU, string.Format("{0}.discount", storeSKU) }; }
        }

        public string Sku
        {
            // Chosen by useDiscount, which ReadSettings always sets to true, so after Load this is
            // the ".discount" SKU.
            get { return settings.useDiscount ? string.Format("{0}.discount", storeSKU) : storeSKU; }
        }

        public string BundleName
        {
            get { return name; }
        }

        public virtual string BundleTitle
        {
            get { return string.Empty; }
        }

        public virtual string BundleDescription
        {
            get { return string.Empty; }
        }

        public virtual string Price
        {
            get
            {
                // Without a billing product, the fallback text of key 206 is returned and hasPrice
                // is left as it was.
                string sku = settings.isDiscount ? string.Format("{0}.discount", storeSKU) : storeSKU;
                BillingProduct billableProductInfo = BillingManager.instance.GetProductWithSku(sku);
                _price = Localization.Get(206);
                if (billableProductInfo != null && billableProductInfo.product != null)
                {
                    decimal billablePrice = billableProductInfo.product.metadata.localizedPrice;
                    string billableSymbol = billableProductInfo.product.metadata.isoCurrencyCode;
                    // Formatted with the current culture and upper-cased, so 4.99 and "USD" give
                    // "4.99 USD".
                    _price = string.Format("{0} {1}", billablePrice, billableSymbol).ToUpper();
                    hasPrice = true;
                }

                return _price;
            }
        }

        public virtual string Discount
        {
            get { return settings.isDiscount ? _discount : string.Empty; }
        }

        protected virtual bool BoughtCondition()
        {
            return false;
        }

        public virtual bool IsBought
        {
            get
            {
                // A subclass condition can latch isBought to true here, but this getter does not
                // save the change.
                if (BoughtCondition())
                    settings.isBought = true;

                return settings.isBought;
            }
        }

        public virtual void Save()
        {
            this.settings.WriteSettings();
        }

        public virtual void Load()
        {
            settings.ReadSettings(name);
            // For example, a discountDuration of 86400 makes end one day after start, so start
            // must be read first.
            settings.duration = TimeSpan.FromSeconds(discountDuration);
            settings.end = settings.start + settings.duration;

            ValuePackManager.instance.UpdateSettings(this);
        }

        public virtual void Init()
        {
        }

        public virtual void OnPurchase()
        {
        }
    }
}

/*
 * Builds the cost and gain of a shop purchase from a ShopItem's XML content. When the game data's
 * cookbook version has no tag, the gain or cost figures in that XML are first replaced with values
 * from GlobalSettings, chosen by the item's id. The inherited Prepare() runs next, and then the
 * first ItemModifier among the resulting Modifiers becomes CostItemModifier, while the gain id and
 * value give GainItemModifier. A null ShopItem stops the constructor right after Init(), leaving
 * the content and origin unset.
 */
using System.Xml;

namespace DriftwoodIsland.Data
{
    public class ShopCostGain : CostGain
    {
        protected ShopItem shopItem;

        public ItemModifier CostItemModifier;
        public ItemModifier GainItemModifier;

        public ShopCostGain(ShopItem shopItem, Base origin = null)
        {
            Init();

			this.shopItem = shopItem;

			// Content is parsed from the item's XML text, and only its first node is kept.
			if (shopItem != null)
			{
				content = Collection.Factory.CreateXmlDocument(this.shopItem.Content).FirstChild;
			}
			else
			{
				return;
			}

			this.origin = origin;

			// Overrides apply only when the tag is null or empty; ids without a case keep the
			// values written in their XML.
			if (string.IsNullOrEmpty(Collection.GameData.CookBookVersion.Tag))
			{
				switch (shopItem.Id)
				{
					case "gem_shop_item_1":
						ModifyGain(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_TIER_1));
						break;
					case "gem_shop_item_2":
						ModifyGain(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_TIER_2));
						break;
					case "gem_shop_item_3":
						ModifyGain(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_TIER_3));
						break;
					case "gem_shop_item_4":
						ModifyGain(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_TIER_4));
						break;
					case "gem_shop_item_5":
						ModifyGain(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_TIER_5));
						break;
					case "gem_shop_item_6":
						ModifyGain(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_TIER_6));
						break;
					case "gem_shop_item_7":
						ModifyGain(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_TIER_7));
						break;
					case "gem_shop_item_disc_05":
						ModifyGain(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_TIER_EXTRA_1));
						break;
					case "gem_shop_item_disc_10":
						ModifyGain(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_TIER_EXTRA_2));
						break;
					case "gem_shop_item_disc_20":
						ModifyGain(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_TIER_EXTRA_3));
						break;
					case "person_shop_item_monkey":
						ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_MONKEY));
						break;
					case "person_shop_item_hank":
						ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_HANK));
						break;
					case "person_shop_item_bear":
						ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_BEAR));
						break;
					case "person_shop_item_sara":
						ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_SARA));
						break;
					case "person_shop_item_voltaire":
						ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_VOLTAIRE));
						break;
					case "person_shop_item_willy":
						ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_WILLY));
						break;
					case "person_shop_item_lucy":
						ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_LUCY));
						break;
					case "person_shop_item_jonathan":
						ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_JONATHAN));
						break;
					case "person_shop_item_joseph":
						ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_JOSEPH));
						break;
					case "person_shop_item_teddy":
						ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_TEDDY));
						break;
					case "person_shop_item_brunhild":
						ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_BRUNHILD));
						break;
					case "person_shop_item_flake":
						ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_FLAKE));
						break;
					case "person_shop_item_charon":
						ModifyCost(GlobalSettings.GetValue(GlobalSettings.Category.SHOP_PERSON_CHARON));
						break;
				}
			}

			// Runs after the overrides have been written into content.
			Prepare();

			if (this.Modifiers != null)
			{
				// Takes the first ItemModifier; if none is found, the last cast leaves
				// CostItemModifier null.
				foreach (var modifier in this.Modifiers)
				{
					this.CostItemModifier = modifier as ItemModifier;
					if (this.CostItemModifier != null)
					{
						break;
					}
				}
			}


			if (string.IsNullOrEmpty(gainId) == false)
			{
				GainItemModifier = new ItemModifier();
				GainItemModifier.Item = Collection.GetObject<Item>(gainId);
				// float.Parse uses the current culture and throws when gainValue is null or not a
				// number.
				GainItemModifier.Current = float.Parse(gainValue);
			}

		}

        public ShopItem ShopItem { get { return shopItem; } }

        /// <summary>
        /// Writes the amount into the gain node and its itemModifier child. For example, gain 50
        /// sets value="50" and current="+50". Zero, a negative amount or missing content changes
        /// nothing.
        /// </summary>
        private void ModifyGain(int gain)
        {
            if (content == null || gain <= 0)
            {
                return;
            }

            XmlElement node = (XmlElement)content.SelectSingleNode("gain");

            if (node != null)
            {
                node.SetAttribute("value", gain.ToString());
                XmlElement child = (XmlElement)node.SelectSingleNode("itemModifier");
                if (child != null)
                {
                    child.SetAttribute("current", "+" + gain);
                }
            }
        }

        /// <summary>
        /// Same as ModifyGain for the cost node, with a minus sign: cost 200 sets value="200" and
        /// current="-200".
        /// </summary>
        private void ModifyCost(int cost)
        {
            if (content == null || cost <= 0)
            {
                return;
            }

            XmlElement node = (XmlElement)content.SelectSingleNode("cost");

            if (node != null)
            {
                node.SetAttribute("value", cost.ToString());
                XmlElement child = (XmlElement)node.SelectSingleNode("itemModifier");
                if (child != null)
                {
                    child.SetAttribute("current", "-" + cost);
                }
            }
        }

    }
}

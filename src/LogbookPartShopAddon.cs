/*
 * Shows the explore's search parts as a row of shop slots and lets the player buy one with
 * diamonds. UpdateAddon refreshes one slot per view. Slots past the end of Data.Search.Parts are
 * hidden; the others show the part's title, icon and price, and the buy button is visible only
 * when the part's amount is full. BuyItem either pays through CommitBuy, possibly after a
 * confirmation, or opens the missing-currency flow. CommitBuy empties the part and, once no parts
 * remain, fixes both the explore and its search at an amount of one with no cost.
 */
using System;
using System.Collections.Generic;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DriftwoodIsland;

public class LogbookPartShopAddon : LogbookAddon<DriftwoodIsland.Data.Explore>
{
    [SerializeField,Header(@"Sprites")] Sprite noPartSprite;
    [SerializeField] Sprite existsPartSprite;
    [SerializeField] Sprite canBuyPartSprite;
    [SerializeField] Sprite hasPartSprite;

    [SerializeField,Header(@"Views")] Image[] views;
    [SerializeField] TextMeshProUGUI[] texts;
    [SerializeField] Image[] backs;
    [SerializeField] Image[] images;

    [SerializeField] Button[] buttons;
    [SerializeField] TextMeshProUGUI[] prices;

    /// <summary>
    /// The price is shown as an absolute value because the cost modifier's value is negative.
    /// </summary>
    const string STRING_FORMAT_SMALL = @"{0} <b><i><sprite name=icons_diamond_min></i></b>";

    /// <summary>
    /// Kept between BuyItem and CommitBuy, because CommitBuy may run later from the confirmation
    /// dialog.
    /// </summary>
    ItemAmount itemAmount;
    ItemModifier itemModifier;
    public override void UpdateAddon () {
        for(int i = 0; i < views.Length; i++) {
            UpdateItem(i);
        }
    }
    /// <summary>
    /// texts, backs and buttons must have at least as many elements as views. images and prices are
    /// read only for slots that have a part.
    /// </summary>
    public void UpdateItem(int index) {
        if(index >= Data.Search.Parts.Count) {
            backs[index].gameObject.SetActive(false);
            views[index].overrideSprite = noPartSprite;
            buttons[index].gameObject.SetActive(false);
            texts[index].gameObject.SetActive(false);
            return;
        }
        backs[index].gameObject.SetActive(true);
        buttons[index].gameObject.SetActive(true);
        texts[index].gameObject.SetActive(true);
        views[index].overrideSprite = existsPartSprite;

        // This is a local variable, so refreshing slots never changes the part that a pending
        // CommitBuy will empty.
        var itemAmount = Data.Search.Parts[index];

        texts[index].text = itemAmount.Item.DescriptionInfo.Title;
        images[index].overrideSprite = itemAmount.Item.IconInfo.GetIcon();
        backs[index].overrideSprite = itemAmount.IsFull() ? canBuyPartSprite : hasPartSprite;

        ShopCostGain COST = ShopManager.instance.GetCostGainForObject(itemAmount.Item);
        bool canPay = ShopManager.instance.CanBuy(COST);

        prices[index].text = string.Format(STRING_FORMAT_SMALL, Mathf.Abs(COST.CostItemModifier.Current).ToString());

        buttons[index].gameObject.SetActive(itemAmount.IsFull());
    }
    public void BuyItem(int index) {
        itemAmount = Data.Search.Parts[index];
        ShopCostGain COST = ShopManager.instance.GetCostGainForObject(itemAmount.Item);
        itemModifier = COST.CostItemModifier;

        if(ShopManager.instance.CanPay(COST)) {
            int cur = Mathf.FloorToInt(itemModifier.Add().current);
            // Costs further below zero than the rush threshold ask for confirmation first. With a
            // threshold of 50, a cost of -80 asks, while -30 buys at once.
            if(cur < -GlobalSettings.GetValue(GlobalSettings.Category.RUSH_CONFIRM_THRESHOLD)) {
                ConfirmationView.instance.Show(CommitBuy, ()=>Mathf.Abs(Mathf.FloorToInt(itemModifier.Add().current)));
            }
            else {
                CommitBuy(true);
            }
        } else {
            MissingInfo COUNTER = MissingManager.instance.Buy(itemModifier);
            // Once the missing currency has been obtained, the purchase of the same slot is
            // retried.
            COUNTER.callback = () => BuyItem(index);
            MissingView.instance.Show(COUNTER);
        }

        UpdateAddon();
    }
    void CommitBuy(bool COMMIT) {
        if(COMMIT) {
            var COST = ShopManager.instance.GetCostGainForObject(itemAmount.Item);
            ShopManager.instance.TryToPay(COST, null, null);

            itemAmount.ChangeToEmpty();
            if(!Data.HasAvailableParts()) {
                Data.Amount.RawCurrent = 1f;
                Data.Amount.Max = 1f;
                Data.Amount.Unlimited = false;
                Data.Cost = new List<ItemAmount>();

                Data.Search.Amount.RawCurrent = 1f;
                Data.Search.Amount.Max = 1f;
                Data.Search.Amount.Unlimited = false;
                Data.Search.Cost = new List<ItemAmount>();
            }
            UpdateAddon();
        }
    }
}

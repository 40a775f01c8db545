/*
 * Works out which resources the player lacks for a single cost, a shop item, an exploration or a
 * build, and how to cover them. Each Buy overload or CostInGems collects cost modifiers into a
 * fresh MissingInfo. Calculate then fills prices, sum, canBuy and buyGems from ShopManager's
 * purchase queue. Purchase either pays the queue directly or starts a gem IAP through
 * BillingManager. A successful IAP comes back through OnPurchase and CheckPurchase, which
 * recalculate the stored _currentInfo and call Purchase again.
 */
using DriftwoodIsland.Data;
using static DriftwoodIsland.Game;
using DriftwoodIsland.Logic;
using System.Collections.Generic;
using UnityEngine;

public class MissingManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it is unset until Awake runs, and a later Awake overwrites it.
    /// </summary>
    public static MissingManager instance;

    /// <summary>
    /// Holds the info being bought across the asynchronous IAP callback, since CheckPurchase has no
    /// other way to reach it.
    /// </summary>
    private MissingInfo _currentInfo;

    /// <summary>
    /// Raised after a direct payment and after each successful IAP recalculation.
    /// </summary>
    public MissingEvent OnChange = new MissingEvent();

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// The modifier is added without a CanPay check, and the view opens only when Calculate reports
    /// canBuy.
    /// </summary>
    public MissingInfo Buy(ItemModifier modifier)
    {
        MissingInfo missingInfo = new MissingInfo();
        missingInfo.cost = new List<ItemModifier>();
        missingInfo.prices = new List<ItemModifier>();
        missingInfo.cost.Add(modifier);
        missingInfo = Calculate(missingInfo);
        if (missingInfo.canBuy)
        {
            MissingView.instance.Show(missingInfo);
        }
        return missingInfo;
    }

    public MissingInfo Buy(CostGain costGain)
    {
        MissingInfo missingInfo = new MissingInfo();
        missingInfo.cost = new List<ItemModifier>();
        missingInfo.prices = new List<ItemModifier>();
        foreach (Modifier modifier in costGain.Modifiers)
        {
            // Modifiers that are not ItemModifier become null here and are skipped, and only costs
            // the shop cannot already pay are kept.
            ItemModifier itemModifier = modifier as ItemModifier;
            if (itemModifier != null && !ShopManager.instance.CanPay(itemModifier))
            {
                missingInfo.cost.Add(itemModifier);
            }
        }
        missingInfo = Calculate(missingInfo);
        return missingInfo;
    }

    public MissingInfo Buy(ShopCostGain shopCostGain)
    {
        MissingInfo missingInfo = new MissingInfo();
        missingInfo.cost = new List<ItemModifier>();
        missingInfo.prices = new List<ItemModifier>();
        missingInfo.cost.Add(shopCostGain.CostItemModifier);
        missingInfo = Calculate(missingInfo);
        return missingInfo;
    }

    /// <summary>
    /// With no shop cost gain, the result has canBuy false and leaves cost and prices null.
    /// </summary>
    public MissingInfo Buy(ShopItem shopItem)
    {
        ShopCostGain costGainForObject = ShopManager.instance.GetCostGainForObject(shopItem);
        if (costGainForObject != null)
        {
            return Buy(costGainForObject);
        }
        return new MissingInfo
        {
            canBuy = false
        };
    }

    public MissingInfo Buy(Explore explore)
    {
        MissingInfo missingInfo = new MissingInfo();
        missingInfo.cost = new List<ItemModifier>();
        missingInfo.prices = new List<ItemModifier>();
        foreach (ItemAmount item in explore.Cost)
        {
            ItemModifier costModifier = item.GetCostModifier();
            if (!item.CanPay())
            {
                missingInfo.cost.Add(costModifier);
            }
        }
        missingInfo = Calculate(missingInfo);
        return missingInfo;
    }

    /// <summary>
    /// Unlike Buy(Build), every cost and part is added whether or not it is already payable or
    /// paid.
    /// </summary>
    public MissingInfo CostInGems(Build build)
    {
        MissingInfo missingInfo = new MissingInfo();
        missingInfo.cost = new List<ItemModifier>();
        missingInfo.prices = new List<ItemModifier>();
        foreach (ItemAmount item in build.Cost)
        {
            ItemModifier costModifier = item.GetCostModifier();
            missingInfo.cost.Add(costModifier);
        }
        if (build.NumberOfParts() > 0)
        {
            foreach (ItemAmount part in build.Parts)
            {
                ItemModifier costModifier2 = part.GetCostModifier();
                missingInfo.cost.Add(costModifier2);
            }
        }
        missingInfo = Calculate(missingInfo);
        return missingInfo;
    }

    public MissingInfo Buy(Build build)
    {
        MissingInfo missingInfo = new MissingInfo();
        missingInfo.cost = new List<ItemModifier>();
        missingInfo.prices = new List<ItemModifier>();
        foreach (ItemAmount item in build.Cost)
        {
            ItemModifier costModifier = item.GetCostModifier();
            // Costs that can already be paid or are already marked paid are left out, so only the
            // shortfall is priced.
            if (!item.CanPay() && !item.IsPayed())
            {
                missingInfo.cost.Add(costModifier);
            }
        }
        if (build.NumberOfParts() > 0)
        {
            foreach (ItemAmount part in build.Parts)
            {
                ItemModifier costModifier2 = part.GetCostModifier();
                if (!part.CanPay() && !part.IsPayed())
                {
                    missingInfo.cost.Add(costModifier2);
                }
            }
        }
        missingInfo = Calculate(missingInfo);
        return missingInfo;
    }

    /// <summary>
    /// Rebuilds prices and the purchase decision from info.cost, and reuses and mutates the passed
    /// object.
    /// </summary>
    public MissingInfo Calculate(MissingInfo info)
    {
        info.canBuy = true;
        info.prices.Clear();
        Dictionary<string, ItemModifier> dictionary = new Dictionary<string, ItemModifier>();
        for (int i = 0; i < info.cost.Count; i++)
        {
            ItemModifier itemModifier = info.cost[i];
            // Abs is needed because Current may be negative. For example, with Max 100 and Current
            // -150, canBuy becomes false, and the break leaves later costs out of prices.
            if (itemModifier.Item.Amount.Max < Mathf.Abs(itemModifier.Current))
            {
                info.canBuy = false;
                break;
            }
            // An item with no shop cost gain cannot be bought, which also stops the loop.
            CostGain costGainForObject = ShopManager.instance.GetCostGainForObject(itemModifier.Item);
            if (costGainForObject == null)
            {
                info.canBuy = false;
                break;
            }
            ItemModifier itemModifier2 = new ItemModifier();
            itemModifier2.Item = itemModifier.Item;
            itemModifier2.Current = itemModifier.Current;
            // Costs sharing an item Id are merged into one entry, so each item appears once in
            // prices.
            if (!dictionary.ContainsKey(itemModifier2.Item.Id))
            {
                dictionary.Add(itemModifier.Item.Id, itemModifier2);
            }
            else
            {
                dictionary[itemModifier2.Item.Id].Change(itemModifier2.Add());
            }
        }
        info.prices.Clear();
        foreach (KeyValuePair<string, ItemModifier> item in dictionary)
        {
            // prices gets one Missing() result per distinct item.
            info.prices.Add(item.Value.Missing());
        }
        dictionary.Clear();
        // The queue is built from the unmerged cost list, and its head becomes sum.
        Queue<ItemModifier> queue = ShopManager.instance.PurchaseQueue(info.cost);
        if (queue.Count > 0)
        {
            info.sum = queue.Peek();
        }
        // Direct payment needs more than one queued entry and a payable sum. A one-entry queue
        // always takes the gem route, and an empty queue makes canBuy false.
        if (queue.Count > 1 && ShopManager.instance.CanPay(info.sum))
        {
            info.buyGems = false;
        }
        else if (queue.Count > 0)
        {
            info.buyGems = true;
        }
        else
        {
            info.canBuy = false;
        }
        return info;
    }

    public void LogMissingInfo(MissingInfo info)
    {
        Log.log(this, "buy gems: {0}", new object[1]
        {
            info.buyGems
        });
        Log.log(this, "can buy: {0}", new object[1]
        {
            info.canBuy
        });
        Log.log(this, "has callback: {0}", new object[1]
        {
            info.callback != null
        });
        Log.log(this, "purchase queue: {0}", new object[1]
        {
            ShopManager.instance.PurchaseQueue(info.cost).Count
        });
    }

    public void Purchase(MissingInfo info)
    {
        // On the gem route, an empty queue means nothing is left to buy, so the callback runs and
        // is cleared so it fires only once.
        if (info.buyGems && ShopManager.instance.PurchaseQueue(info.cost).Count == 0)
        {
            if (info.callback != null)
            {
                info.callback();
                info.callback = null;
            }
            return;
        }
        _currentInfo = info;
        Queue<ItemModifier> queue = ShopManager.instance.PurchaseQueue(_currentInfo.cost);
        if (_currentInfo.buyGems)
        {
            if (queue.Count > 0)
            {
                ItemModifier itemModifier = queue.Peek();
                // The gem pack is chosen by the magnitude of the queue head's Current.
                ShopCostGain closestGemIAP = ShopManager.instance.GetClosestGemIAP(Mathf.Abs(itemModifier.Current));
                // Removing before adding keeps a single subscription when Purchase repeats.
                BillingManager.instance.OnPurchase.RemoveListener(OnPurchase);
                BillingManager.instance.OnPurchase.AddListener(OnPurchase);
                ShopManager.instance.TryToPay(closestGemIAP, "Missing Resources", "Purchased IAP");
            }
            if (_currentInfo.cost.Count > 0)
            {
                // Drops the first cost entry even when the queue was empty.
                _currentInfo.cost.RemoveAt(0);
            }
        }
        else
        {
            // Pays the whole queue at once, then runs the callback once, marks the info unbuyable
            // and refreshes the build and explore views.
            ShopManager.instance.TryToPay(queue, "Missing Resources", "Buy Missing Resources");
            if (info.callback != null)
            {
                info.callback();
                info.callback = null;
            }
            _currentInfo.canBuy = false;
            OnChange.Invoke(_currentInfo);
            BuildView.Refresh();
            ExploreView.Refresh();
        }
    }

    private void OnPurchase(bool SUCCESS, BillingProduct PRODUCT)
    {
        Log.log(this, "purchase callback");
        // Unsubscribing here means each IAP result is handled once.
        BillingManager.instance.OnPurchase.RemoveListener(OnPurchase);
        StartCoroutine(CheckPurchase(SUCCESS));
    }

    private System.Collections.IEnumerator CheckPurchase(bool SUCCESS)
    {
        // The two yields delay the recalculation by two frames after the billing callback.
        yield return null;
        yield return null;
        // A failed purchase does nothing, and _currentInfo stays as it was.
        if (SUCCESS)
        {
            _currentInfo = Calculate(_currentInfo);
            Purchase(_currentInfo);
            OnChange.Invoke(_currentInfo);
        }
    }
}

/*
 * Item-level resource operations. Change applies a delta to an item's amount, then fires
 * achievements, sends analytics, unlocks sealed items and refreshes the resources view. The
 * ItemAmount helpers treat an amount as a cost, where Max is the total required and Current is
 * what has been put in so far. The cost and missing-cost modifiers, CanPay and Pay all work from
 * that difference against the item's own stock.
 */
using UnityEngine;
using DriftwoodIsland.Data;
using System.Collections.Generic;

namespace DriftwoodIsland.Logic {
	public static class ItemExtension {
		/// <summary>
		/// Only Part items open a popup. Other items do nothing.
		/// </summary>
		public static void ShowInfo(this Item item) {
			if (item is Part) {
				(item as Part).ShowInfo();
			}
		}

		public static void ShowInfo(this Part part) {
			Game.PopupView.CreatePartPopup(part);
		}

		public static Change Change(this ItemAmount itemAmount, ItemAmountModifier modifier) {
			return ((Amount)itemAmount).Change(((Modifier)modifier).Add());
		}

		/// <summary>
		/// Unlike Change, this sets Max to change.max outright instead of adding it.
		/// </summary>
		public static Change SetCap(this Item item, Change change, string context = null) {
			bool capIncreased = change.max > 0;
			item.Amount.Max = change.max;
			if (capIncreased) {
				AnalyticsManager.SendEvent("resource_cap_change", new Dictionary<string, object> {
					{ "amount", Mathf.RoundToInt(item.Amount.Max) },
				});
			}

			if (Game.IsReady) {
				Game.ResourcesView.Refresh();
			}

			return change;
		}

		public static Change Change(this Item item, Change change, ResourceChangeType type, string context = null, string contextId = null) {
			if (item is Part) {
				AchievementManager.TriggerEvent(EventTrigger.FIND_PART, item.Group);
			}
			if (item is Resource && change.current > 0) {
				AchievementManager.TriggerEvent(EventTrigger.COLLECT, item.Id, change.current);
			}

			// Captured before item.Amount.Change, which trims change.current and makes it
			// absolute. Analytics therefore reports the requested amount rather than the applied
			// one.
			int amount = (int)Mathf.Abs(change.current);
			// Read before the change too, since the returned max is made absolute and a decrease
			// would look like an increase.
			bool capIncreased = change.max > 0;

			change = item.Amount.Change(change);

			if (capIncreased) {
				AnalyticsManager.SendEvent("resource_cap_change", new Dictionary<string, object> {
					{ "amount", Mathf.RoundToInt(item.Amount.Max) },
				});
			}

			string gemsId = "resource_gem";
			switch (type) {
			case ResourceChangeType.Cost:
				if (item.Id == gemsId) {
					context = context ?? "Gameplay";
					contextId = contextId ?? "Gameplay";
					AnalyticsManager.GemsSpent(context, contextId, amount);
				} else {
					AnalyticsManager.ResourceSpent(item.Id, amount);
				}
				break;
			case ResourceChangeType.Gain:
				AnalyticsManager.ResourceEarned(item.Id, amount);
				if (item.Id == gemsId) {
					AnalyticsManager.EconomyTransaction("Award during game", string.Format("{0} {1}", amount, item.Id), amount, string.IsNullOrEmpty(contextId) ? "Gameplay" : contextId);
				}
				break;
			case ResourceChangeType.Buy:
				AnalyticsManager.ResourceBought(item.Id, amount);
				break;
			}

			// A sealed item unlocks once it holds a positive amount.
			if (item.Amount.Current > 0 && item.IsSealed()) {
				item.Unlock();
			}

			if (Game.IsReady) {
				Game.ResourcesView.Refresh();
			}

			return change;
		}

		/// <summary>
		/// Already-full costs return false. Otherwise the cost is charged only when the shop can
		/// cover it. The cost modifier's Current is Current − Max, for example 3 − 10 = −7, and the
		/// amount receives that modifier's Remove, meaning its Inverse.
		/// </summary>
		public static bool Pay(this ItemAmount itemAmount, string context = null, string contextId = null) {
			bool paid = true;

			if (itemAmount.IsPayed()) {
				return false;
			}

			ItemModifier modifier = itemAmount.GetCostModifier();
			if (ShopManager.instance.CanPay(modifier)) {
				ShopManager.instance.TryToPay(modifier, context, contextId);
				((Amount)itemAmount).Change(modifier.Remove());
			}
			return paid;
		}

		/// <summary>
		/// Adds the item's stock to the modifier's amount. With stock 5 and a cost of −8, the
		/// result is −3.
		/// </summary>
		public static ItemModifier Missing(this ItemModifier modifier) {
			ItemModifier missingCost = new ItemModifier();
			missingCost.Item = modifier.Item;
			missingCost.Current = missingCost.Item.Amount.Current + modifier.Current;
			return missingCost;
		}
		/// <summary>
		/// Shortfall between what is still owed and the item's stock, never below 0, stored as a
		/// negative Current. With Max 10, Current 2 and stock 5, 8 is owed, so the result is −3.
		/// </summary>
		public static ItemModifier GetMissingCostModifier(this ItemAmount itemAmount) {
			ItemModifier missingCost = new ItemModifier();
			missingCost.Item = itemAmount.Item;
			float maxvalue = itemAmount.Max - itemAmount.Current;
			float itemValue = itemAmount.Item.Amount.Current;
			float missingValue = maxvalue - itemValue;
			missingValue = Mathf.Max(missingValue, 0);
			missingCost.Current = -missingValue;
			return missingCost;
		}


		public static ItemModifier GetCostModifier(this ItemAmount itemAmount) {
			ItemModifier cost = new ItemModifier();
			cost.Item = itemAmount.Item;
			cost.Current = itemAmount.Current - itemAmount.Max;
			return cost;
		}

		public static void ChangeToFull(this Amount amount) {
			amount.RawCurrent = amount.Max;
		}

		/// <summary>
		/// Sets RawCurrent to 0 rather than to Min.
		/// </summary>
		public static void ChangeToEmpty(this Amount amount) {
			amount.RawCurrent = 0;
		}

		public static bool IsPayed(this ItemAmount itemAmount) {
			bool paid = true;
			paid = itemAmount.IsFull();
			return paid;
		}

		public static bool CanPay(this ItemAmount itemAmount) {
			bool paid = true;
			// Replaces the item with the instance looked up by Id in Collection before reading its
			// stock. The result is true when the remaining cost, Max − Current, does not exceed
			// that stock.
			itemAmount.Item = Collection.GetObject<Item>(itemAmount.Item.Id);
			float maxvalue = itemAmount.Max - itemAmount.Current;
			float itemValue = itemAmount.Item.Amount.Current;
			if (maxvalue > itemValue) {
				paid = false;
			}
			return paid;
		}
	}
}

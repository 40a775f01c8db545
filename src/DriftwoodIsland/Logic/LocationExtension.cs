/*
 * Extension methods over location models cover several concerns: the Discover and Search
 * sub-states of an Explore, the assignment state of any Location, paying costs, Labor production
 * over time, story lists, and locking. CreateDynamicCost turns dynamic modifiers into fixed
 * ItemAmount cost lists. CanPay checks those lists and Pay spends them. Production splits a time
 * span at every moment the output rate can change and asks Calculate for the rate in each slice.
 * Lock state itself is kept by LockExtension, which these methods call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland.Logic {
	using static DriftwoodIsland.Data.Collection;

	public static class LocationExtension {

		#region Explore

		/// <summary>
		/// Only the first story is asked for an enemy, and null comes back when there are no
		/// stories or that story has none.
		/// </summary>
		public static Enemy GetEnemy(this Explore location) {
			if (location.HasStories()) {
				var enemy = StoryManager.instance.GetEnemy(location.Stories[0]);
				if(enemy != null) {
					return enemy;
				}
			}


			return null;
		}

		public static Garden GetGarden(this Explore location) {
			if (location.HasStories()) {
				var garden = StoryManager.instance.GetGarden(location.Stories[0]);
				if(garden != null) {
					return garden;
				}
			}

			return null;
		}

		public static bool HasSearch(this Explore location) {
            return location.Search != null;
        }
        /// <summary>
        /// True only when a Search exists and is not locked; IsLocked also returns false for a null
        /// model.
        /// </summary>
        public static bool IsSearch(this Explore location) {
            var hasSearch = location.HasSearch();
            return hasSearch && !location.Search.IsLocked();
        }


		public static bool HasDiscover(this Explore location) {
			return location.Discover != null;
		}

		public static bool IsDiscover(this Explore location) {
            var hasDiscover = location.HasDiscover();
            return hasDiscover && !location.Discover.IsLocked();
        }

		/// <summary>
		/// Only Buff, Tool, Hat and Key items count as consumables, so any other item gives a count
		/// of zero below.
		/// </summary>
		public static bool HasConsumables(this Forage location) {
			var item = location.ItemAmount.Item;
			return item is Buff || item is Tool || item is Hat || item is Key;
		}

		public static float NumOfConsumables(this Forage location) {
			return location.HasConsumables() ? location.ItemAmount.Current : 0f;
		}

		/// <summary>
		/// The order matters. Discover is locked first so that IsDiscover is false, and Search is
		/// unlocked before CreateDynamicCost, so that the Search branch runs and rebuilds
		/// Search.Cost. That new list then becomes the location's own Cost.
		/// </summary>
		public static void ChangeFromDiscoverToSearch(this Explore location) {
			if (location.HasDiscover()) {
				LockExtension.Lock(location.Discover);
			}

			if (location.HasSearch()) {
				LockExtension.Unlock(location.Search);
			}

			location.Duration = location.Search.Duration;
			location.Amount = new Amount();
			// An unlimited amount also makes Lock cancel any running work on this location.
			location.Amount.Unlimited = true;

			location.CreateDynamicCost();
			location.Cost = location.Search.Cost;
		}

		/// <summary>
		/// A null or empty list gives false; otherwise the result is true as soon as one part is
		/// not empty.
		/// </summary>
		public static bool HasAvailableParts(this Search search) {
			if (search.Parts == null) {
				return false;
			}

			if (search.Parts.Count == 0) {
				return false;
			}

			for (int i = 0; i < search.Parts.Count; i++) {
				if (search.Parts[i].IsEmpty() == false) {
					return true;
				}
			}

			return false;
		}

		public static bool HasAvailableParts(this Explore location) {
			if (location.HasSearch() == false) {
				return false;
			}
			
			if (location.Search.Parts == null) {
				return false;
			}

			if (location.Search.Parts.Count == 0) {
				return false;
			}

			for (int i = 0; i < location.Search.Parts.Count; i++) {
				if (location.Search.Parts[i].IsEmpty() == false) {
					return true;
				}
			}

			return false;
		}
		#endregion

		#region Location

		/// <summary>
		/// A null location counts as unoccupied, so the state checks below never touch a missing
		/// Assignment.
		/// </summary>
		public static bool IsOccupied(this Location location) {
			if (location == null) {
				return false;
			}

			var hasAssignment = location.Assignment != null;
			return hasAssignment;
		}

		public static bool IsBusyWorking(this Location location) {
			return location.IsOccupied() && location.Assignment.State == AssignmentState.Active;
		}

		public static bool IsReadyForWork(this Location location) {
			// Each of these states requires an assignment first; ready and done map to two
			// distinct inactive assignment states.
			return location.IsOccupied() && location.Assignment.State == AssignmentState.InactiveNotEnoughMeterial;
		}

		public static bool IsDoneWorking(this Location location) {
			return location.IsOccupied() && location.Assignment.State == AssignmentState.InactiveNotEnoughPeople;
		}

		#endregion

		#region Cost

		/// <summary>
		/// A gem cost is found by matching the item id string, not by item type.
		/// </summary>
		public static bool ContainsGemCost(this Location location) {
			if (location.Cost != null) {
				for (int i = 0; i < location.Cost.Count; i++) {
					if (location.Cost[i].Item.Id == "resource_gem") {
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Every Cost entry, and every part of a Build, must report paid. A null list is skipped,
		/// so a location with neither counts as paid.
		/// </summary>
		public static bool IsPayed(this Location location) {
			if (location.Cost != null) {
				for (int i = 0; i < location.Cost.Count; i++) {
					if (location.Cost[i].IsPayed() == false) {
						return false;
					}
				}
			}

			var build = location as Build;
			if (build != null && build.Parts != null) {
				for (int i = 0; i < build.Parts.Count; i++) {
					if (build.Parts[i].IsPayed() == false) {
						return false;
					}
				}
			}

			return true;
		}

		public static bool CanPay(this Location location) {
			if (location.Cost != null) {
				for (int i = 0; i < location.Cost.Count; i++) {
					if (location.Cost[i].CanPay() == false) {
						return false;
					}
				}
			}

			var explore = location as Explore;
			// An Explore whose Search is unlocked cannot be paid for while the world's UseParts
			// flag is off, whatever its costs.
			if (explore != null && explore.IsSearch() && GameData.World.UseParts == false) {
				return false;
			}

			var build = location as Build;
			if (build != null && build.Parts != null) {
				for (int i = 0; i < build.Parts.Count; i++) {
					if (build.Parts[i].CanPay() == false) {
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Nothing is spent unless CanPay passes for everything. Then each cost and each build part
		/// is paid and the resources view is refreshed.
		/// </summary>
		public static bool Pay(this Location location) {
			if (location.CanPay()) {
				if (location.Cost != null) {
					for (int i = 0; i < location.Cost.Count; i++) {
						location.Cost[i].Pay(null, null);
					}
				}

				var build = location as Build;
				if (build != null && build.Parts != null) {
					for (int i = 0; i < build.Parts.Count; i++) {
						build.Parts[i].Pay(null, null);
					}
				}

				Game.ResourcesView.Refresh();
				return true;
			}

			return false;
		}

		#endregion

		#region Build

		public static int NumberOfParts(this Build location) {
			return location.Parts != null ? location.Parts.Count : 0;
		}

		#endregion

		#region Labor

		/// <summary>
		/// Only Forest labor produces; Calculate returns null for every other type.
		/// </summary>
		public static bool HasProduction(this Labor location) {
			return location.Type == LaborType.Forest;
		}

		/// <summary>
		/// Gives the hourly rate at one instant by writing into the shared location.ItemModifier.
		/// Each producing person adds forage skill times SkillFactor, BaseFactor is added once if
		/// anyone produced, and an active bottle effect doubles the total. Example: skills 3 and 5,
		/// SkillFactor 0.5 and BaseFactor 1 give 4 + 1 = 5, or 10 with the bottle.
		/// </summary>
		public static ItemModifier Calculate(this Labor location, DateTime time) {
			if (location.HasProduction() == false) {
				return null;
			}

			// The modifier is shared between calls, so it is reset before accumulating.
			location.ItemModifier.Current = 0f;

			if (location.IsOccupied() && location.Assignment.People != null && location.Assignment.People.Count > 0) {
				int num = 0;
				for (int i = 0; i < location.Assignment.People.Count; i++) {
					if (Work.IsProducing(location.Assignment.People[i], time)) {
						location.ItemModifier.Current += location.Assignment.People[i].FindSkill(SkillType.FORAGE).Current * location.SkillFactor;
						++num;
					}
				}

				if (num > 0) {
					location.ItemModifier.Current += location.BaseFactor;
				} else {
					location.ItemModifier.Current = 0f;
				}
			}

            location.ItemModifier.Current *= GameData.World.BottleEffect.IsActive(time) ? 2f : 1f;

			return location.ItemModifier;
		}

		/// <summary>
		/// Adds up output over [start, end] into a new modifier, leaving the shared one untouched.
		/// Each slice between rate changes uses the rate at its start, taken as per hour. Example:
		/// a rate of 5 for 30 minutes adds 5 × 1800 / 3600 = 2.5.
		/// </summary>
		public static ItemModifier Production(this Labor location, DateTime start, DateTime end) {
			var production = new ItemModifier() {
				Item = location.ItemModifier.Item,
				Current = 0f
			};

			if (location.Assignment == null || location.Assignment.People == null) {
				return production;
			}

			List<DateTime> timeChanges = new List<DateTime>();
			timeChanges.Add(start);
			timeChanges.Add(end);
			if (GameData.World.BottleEffect != null) {
				timeChanges.Add(GameData.World.BottleEffect.EffectStart);
				timeChanges.Add(GameData.World.BottleEffect.EffectEnd);
			}
			// A person's work start and end are the moments their contribution can switch on or
			// off.
			foreach (var person in location.Assignment.People) {
				if (person.IsBusy() == false) {
					continue;
				}

				timeChanges.Add(Work.WorkStart(person));
				timeChanges.Add(Work.WorkEnd(person));
			}

			// Points outside the span are dropped, and duplicates are removed so that no
			// zero-length slices occur.
			timeChanges = timeChanges.FindAll(arg => { return start <= arg && arg <= end; }).Distinct().OrderBy(arg => { return arg.Ticks; }).ToList();

			for (int i = 1; i < timeChanges.Count; ++i) {
				var start2 = timeChanges[i - 1];
				var end2 = timeChanges[i];

				var duration = end2 - start2;
				// Calculate overwrites location.ItemModifier, so its value is used at once, before
				// the next slice.
				var modifier = location.Calculate(start2);
				production.Current += modifier.Current * (float)duration.TotalSeconds / 3600f;
			}

			return production;
		}

		#endregion

		#region Stories

		/// <summary>
		/// The list is created on demand, and a duplicate or a null location is ignored.
		/// </summary>
		public static void AddStory(this Location location, Story story) {
			if(location == null) {
				return;
			}

			if (location.Stories == null) {
				location.Stories = new List<Story>();
			}

			if (location.Stories.Contains(story)) {
				return;
			}

			location.Stories.Add(story);
		}

		public static void RemoveStory(this Location location, Story story) {
			if (location == null) {
				return;
			}

			if (location.Stories == null) {
				return;
			}

			if (location.Stories.Contains(story) == false) {
				return;
			}

			// An emptied list is set back to null, so HasStories and AddStory must handle both
			// null and empty.
			location.Stories.Remove(story);
			if (location.Stories != null && location.Stories.Count == 0) {
				location.Stories = null;
			}
		}

		public static bool HasStories(this Location location) {
			if (location.Stories == null) {
				return false;
			}

			return location.Stories.Count > 0;
		}

		#endregion

		#region Lock

		/// <summary>
		/// Costs are rebuilt from dynamic modifiers first; LockExtension then clears the lock and
		/// raises its unlock count.
		/// </summary>
		public static void Unlock(this Location location) {
			location.CreateDynamicCost();

			LockExtension.Unlock(location);
		}

		public static void Lock(this Location location) {
			if (location == null) {
				return;
			}

			var explore = location as Explore;
			// Occupied unlimited explores have their work cancelled before the lock is set.
			if (explore != null && explore.Amount != null && explore.Amount.Unlimited && location.IsOccupied()) {
				Work.Cancel(location);
			}

			LockExtension.Lock(location);
		}

		/// <summary>
		/// For an Explore, Discover wins when both are unlocked. A missing or empty dynamic list
		/// leaves the existing Cost as it is.
		/// </summary>
		public static void CreateDynamicCost(this Location location) {
			var explore = location as Explore;
			if (explore != null) {
				if (explore.IsDiscover()) {
					if (explore.Discover.DynamicCost != null && explore.Discover.DynamicCost.Count > 0) {
						explore.Discover.Cost = CalculateCostFromDynamicCost(explore.Discover.DynamicCost);
					}
				} else if (explore.IsSearch()) {
					if (explore.Search.DynamicCost != null && explore.Search.DynamicCost.Count > 0) {
						explore.Search.Cost = CalculateCostFromDynamicCost(explore.Search.DynamicCost);
					}
				}
			}

			var build = location as Build;
			if (build != null && build.DynamicCost != null && build.DynamicCost.Count > 0) {
				build.Cost = CalculateCostFromDynamicCost(build.DynamicCost);
			}
		}

		/// <summary>
		/// Each modifier becomes an unpaid cost (RawCurrent 0) whose Max is the size of its
		/// recalculated change, so a change of -12 gives Max 12. AddRecalculated is called once per
		/// modifier on every rebuild.
		/// </summary>
		static List<ItemAmount> CalculateCostFromDynamicCost(List<ItemModifier> itemModifers) {
			List<ItemAmount> costs = new List<ItemAmount>();
			foreach (var itemModifier in itemModifers) {
				var cost = new ItemAmount();
				var change = itemModifier.AddRecalculated();

				cost.Item = itemModifier.Item;
				cost.RawCurrent = 0f;
				cost.Max = Mathf.Abs(change.current);
				costs.Add(cost);
			}
			return costs;
		}

		#endregion
	}
}

using System;
using System.Collections.Generic;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using Fabric.Crashlytics;
using DG.Tweening;

/// <summary>
/// Static facade over the analytics and social layers; every event goes out only when a Kongregate
/// connection exists, and otherwise it is dropped without error.
/// </summary>
public class AnalyticsManager : UnityEngine.EventSystems.UIBehaviour {

	/// <summary>
	/// Only resource ids listed here are tracked; any other id passed to the Resource* methods is
	/// ignored. The counters are static, so they persist across scenes until ResourceClear runs.
	/// </summary>
	private static Dictionary<string, ResourceAmount> currencies = new Dictionary<string, ResourceAmount>{
		{ "resource_food",		new ResourceAmount{ eventId = "soft_currency_1" } },
		{ "resource_wood",		new ResourceAmount{ eventId = "soft_currency_2" } },
		{ "resource_stone",		new ResourceAmount{ eventId = "soft_currency_3" } },
		{ "resource_rope",		new ResourceAmount{ eventId = "soft_currency_4" } },
		{ "resource_metal",		new ResourceAmount{ eventId = "soft_currency_5" } },
		{ "resource_coal",		new ResourceAmount{ eventId = "soft_currency_6" } },
		{ "resource_essence",	new ResourceAmount{ eventId = "soft_currency_7" } },
		{ "resource_gem",		new ResourceAmount{ eventId = "hard_currency" } },
	};

	/// <summary>
	/// Running totals for one currency since the last clear. The balance is a snapshot overwritten
	/// on each GetAnalyticsData call, and Clear leaves it untouched.
	/// </summary>
	private class ResourceAmount {
		public string eventId;
		public float earned;
		public float spent;
		public float bought;
		public float balance;
		public void Clear() {
			earned = spent = bought = 0;
		}
	}

	/// <summary>
	/// Builds the session payload. With CLEAR true, the earned, spent and bought counters reset
	/// after they are copied, so each report covers only the interval since the previous cleared
	/// report.
	/// </summary>
	public static Dictionary<string, object> GetAnalyticsData(bool CLEAR) {
		string debug = string.Empty;

		Dictionary<string, object> data = new Dictionary<string, object>();
		if (Collection.IsGameDataLoaded) {
			var resources = Collection.GetGroup<Resource>("resource");
			foreach (Resource resource in resources) {
				ResourceAmount item;
				// Game resources missing from the currency table are skipped. A tracked currency
				// that is absent from game data keeps its last balance.
				if (currencies.TryGetValue(resource.Id, out item) == false) {
					continue;
				}
				item.balance = resource.Amount.Current;

				debug += ", " + resource.Id + ":" + item.balance;
			}
			// Each currency contributes four keys, so the eight entries give 32 keys, such as
			// "hard_currency_spent" for gems. The values are copied as boxed floats, so clearing
			// afterwards does not change them.
			foreach (var item in currencies.Values) {
				data.Add(item.eventId +"_bought", item.bought);
				data.Add(item.eventId +"_earned", item.earned);
				data.Add(item.eventId +"_spent", item.spent);
				data.Add(item.eventId +"_balance", item.balance);
			}
		}

		// The playfab_id key is left out entirely rather than sent empty before PlayFab sign-in.
		if (string.IsNullOrEmpty(Game.Instance.PlayfabId) == false) {
			data.Add("playfab_id", Game.Instance.PlayfabId);
		}

		FacebookConnection facebook = SocialManager.GetConnection<FacebookConnection>();
		// A missing connection reports as not connected, and the id keys are then sent as null
		// instead of being omitted.
		data.Add("fb_connected", facebook != null && facebook.IsLoggedIn);
		data.Add("fb_id", facebook != null ? facebook.UserId : null);

		KongregateConnection kongregate = SocialManager.GetConnection<KongregateConnection>();
		data.Add("kongregate_connected", kongregate != null && kongregate.IsLoggedIn);

		data.Add("total_friends", SocialManager.GetFriends().Count);
		// Collection.GameData is read here even when IsGameDataLoaded was false above.
		data.Add("steam_engine", Collection.GameData.World.UseSteamEngine);
		data.Add("water_bottle", Collection.GameData.World.UseBottle);

		GoogleplayConnection google = SocialManager.GetConnection<GoogleplayConnection>();
		data.Add("google_play_connected", google != null && google.IsLoggedIn);
		data.Add("google_play_username", google != null ? google.UserName : null);
		data.Add("google_play_services_id", google != null ? google.UserId : null);
		data.Add("test_group_id", GlobalSettings.AbTest);

		if (string.IsNullOrEmpty(Collection.GameData.CookBookVersion.Tag) == false) {
			data.Add("scenario_group_id", Collection.GameData.CookBookVersion.Tag);
		}

		// collection_count is sent only once hunt state data exists.
		if (HuntManager.GetState().Data != null) {
			data.Add("collection_count", HuntManager.UniqueKills);
		}

		// The clear happens after every value has been copied into the dictionary; moving it
		// earlier would report zero counters.
		if (CLEAR) {
			ResourceClear();
		}

		return data;
	}

	public static void ResourceClear() {
		foreach (var item in currencies.Values) {
			item.Clear();
		}
	}


	#region Events

	/// <summary>
	/// Sends the event directly, with no try/catch around it, unlike SendEvent below.
	/// </summary>
	public static void GemsSpent(string CONTEXT, string CONTEXT_ID, float AMOUNT) {
		KongregateConnection kongregate = SocialManager.GetConnection<KongregateConnection>();
		if (kongregate != null) {
			kongregate.SendEvent("gems_spent",
				new Dictionary<string, object>{
					{ "context", CONTEXT },
					{ "context_id", CONTEXT_ID },
					{ "amount", AMOUNT },
				});
		}
	}

	#region analytica

	/// <summary>
	/// A negative AMOUNT lowers the total. No validation is done.
	/// </summary>
	public static void ResourceSpent(string RESOURCE_ID, float AMOUNT) {
		ResourceAmount item;
		if (currencies.TryGetValue(RESOURCE_ID, out item)) {
			item.spent += AMOUNT;
		}
	}

	public static void ResourceBought(string RESOURCE_ID, float AMOUNT) {
		ResourceAmount item;
		if (currencies.TryGetValue(RESOURCE_ID, out item)) {
			item.bought += AMOUNT;
		}
	}

	public static void ResourceEarned(string RESOURCE_ID, float AMOUNT) {
		ResourceAmount item;
		if (currencies.TryGetValue(RESOURCE_ID, out item)) {
			item.earned += AMOUNT;
		}
	}

	/// <summary>
	/// This Event shall be sent for every single purchase regardless of the source (IAP or soft currency) 
	/// or the item/product purchased.This Event must be accompanied of at least soft currency change and item_group_bought,
	/// although it is possible to send other related Events.
	/// </summary>
	/// <param name="TYPE">{“Item_Purchase_Using_Hard_Currency” or “Item_Purchase_Using_Soft_Currency” or “IAP”, etc.}</param>
	/// <param name="RESOURCES_SUMMARY">A summary all resources currently held by the user.
	/// e.g. soft_currency_1:300, soft_currency_2: 100, hard_currency: 2000 (if no soft_currency_x is needed, item is omitted).</param>
	/// <param name="HARD_CURRENCY_CHANGE">How much premium currency was gained or lost during this transaction.</param>
	/// <param name="CONTEXT_OF_OFFER">{ “Side Bar”, “Video Ad”, “Piggy Bank Purchase”, “First-Time Purchase”, etc.}
	/// How did the purchase come about? (offer link)</param>
	public static void EconomyTransaction(string TYPE, string RESOURCES_SUMMARY, int HARD_CURRENCY_CHANGE, string CONTEXT_OF_OFFER) {
		KongregateConnection kongregate = SocialManager.GetConnection<KongregateConnection>();
		if (kongregate != null) {
			kongregate.SendEvent("economy_transactions",
				new Dictionary<string, object>{
					{ "type", TYPE },
					{ "resources_summary", RESOURCES_SUMMARY },
					{ "hard_currency_change", HARD_CURRENCY_CHANGE },
					{ "context_of_offer", CONTEXT_OF_OFFER }
				});
		}
	}


	/// <summary>
	/// This event tracks whether players are progressing through the game or getting stuck by sending a custom 
	/// event on the completion of every tutorial step.
	/// This should be fired anytime a step is completed.
	/// </summary>
	/// <param name="TUTORIAL_TYPE">type {“Onboarding”, “Tribe Unlocking”, “HideOut Unlocking”, “MapEvents Unlocking”, etc.}
	/// What type/group of task(s), scenarios, or onboarding pops up the goal of this step?</param>
	/// <param name="DESCRIPTION">Short description of this step. e.g. “Hive Goal”, “Unlock Singsung”, “Send Scouts fast”, etc.</param>
	/// <param name="STEP_NUMBER">The number of the tutorial step. Starts on 1, not 0.</param>
	/// <param name="IS_FINAL">Set to true if the tutorial is complete.</param>
	public static void TutorialStep(string TUTORIAL_TYPE, string DESCRIPTION, int STEP_NUMBER, bool IS_FINAL) {
		KongregateConnection kongregate = SocialManager.GetConnection<KongregateConnection>();
		if (kongregate != null) {
			kongregate.SendEvent("tutorial_step_ends",
				new Dictionary<string, object>{
					{ "tutorial_type", TUTORIAL_TYPE },
					{ "description", DESCRIPTION },
					{ "step_number", STEP_NUMBER },
					{ "is_final", IS_FINAL },
				});
		}
	}

	/// <summary>
	/// This event tracks whether players are progressing through the game or getting stuck by sending a custom event on the completion of every task and scenario.
	/// This should be fired anytime a task/scenario timer is complete.
	/// </summary>
	/// <param name="TASK_ID">Task or Scenario ID from cookbook 'tasks' or cookbook 'scenariotask'.</param>
	/// <param name="TASK_TYPE">{“Task” or “Single Scenario”}</param>
	/// <param name="DESCRIPTION">Short description of this task. e.g. “Hive Goal”, “Unlock Singsung”, “Send Scouts fast”, etc.</param>
	/// <param name="HARD_CURRENCY_CHANGE">How much premium currency was gained or lost during this transaction.</param>
	public static void TaskCompletes(string TASK_ID, string TASK_TYPE, string DESCRIPTION, int HARD_CURRENCY_CHANGE) {
		KongregateConnection kongregate = SocialManager.GetConnection<KongregateConnection>();
		if (kongregate != null) {
			kongregate.SendEvent("task_completes",
				new Dictionary<string, object>{
					{ "task_id", TASK_ID },
					{ "task_type", TASK_TYPE },
					{ "task_description", DESCRIPTION },
					{ "hard_currency_change", HARD_CURRENCY_CHANGE },
				});
		}
	}


	/// <summary>
	/// This Event shall be sent on every Location event search, this way we can see the frequency of those searches.
	/// </summary>
	/// <param name="LOCATION_ID">Id of the location being searched.</param>
	public static void LocationSearch(string LOCATION_ID) {
		KongregateConnection kongregate = SocialManager.GetConnection<KongregateConnection>();
		if (kongregate != null) {
			kongregate.SendEvent("location_search",
				new Dictionary<string, object>{
					{ "location_id", LOCATION_ID }
				});
		}
	}

	/// <summary>
	/// This Event shall be sent on every location clear, to understand how many users finished a location and the average number of users per location.
	/// </summary>
	/// <param name="PART_ID">Part id from cookbook 'parts'</param>
	/// <param name="LOCATION_ID">Location id from cookbook 'location'</param>
	public static void PartFound(string PART_ID, string LOCATION_ID) {
		KongregateConnection kongregate = SocialManager.GetConnection<KongregateConnection>();
		if (kongregate != null) {
			kongregate.SendEvent("part_found",
				new Dictionary<string, object>{
					{ "part_id", PART_ID },
					{ "location_id", LOCATION_ID }
				});
		}
	}


	/// <summary>
	/// This event tracks the rate player gets survivors. 
	/// </summary>
	/// <param name="SURVIVOR_ID">Id of the Survivor. e.g. “Raider#”, “TownsPerson#”, etc).</param>
	/// <param name="CONTEXT">The way a player acquired your survivor. You can check the possible values for the context key here:
	/// https://github.com/kongregate/api/blob/master/analytics/map_analytics/expedition_complete.md.</param>
	public static void SurvivorUnlock(string SURVIVOR_ID, string CONTEXT) {
		KongregateConnection kongregate = SocialManager.GetConnection<KongregateConnection>();
		if (kongregate != null) {
			kongregate.SendEvent("survivor_unlock",
				new Dictionary<string, object>{
					{ "survivor_id", SURVIVOR_ID },
					{ "context", CONTEXT }
				});
		}
	}

	#endregion

	/// <summary>
	/// Makes a call to API for the given outstanding campaign on launch
	/// </summary>
	public static void TasksStart() {
		// Failures are recorded to Crashlytics and swallowed, so analytics errors never propagate
		// into the caller.
		try {
			KongregateConnection kongregate = SocialManager.GetConnection<KongregateConnection>();
			if (kongregate != null) {
				kongregate.TasksStart();
			}
		} catch(Exception e) {
			Crashlytics.RecordCustomException("AnalyticsManager.TasksStart()", e.Message, e.StackTrace);
		}
	}

	/// <summary>
	/// General purpose event tracker
	/// </summary>
	public static void SendEvent(string ID, Dictionary<string, object> DATA) {
		try {
			KongregateConnection kongregate = SocialManager.GetConnection<KongregateConnection>();
			if (kongregate != null) {
				kongregate.SendEvent(ID, DATA);
			}
		} catch (Exception e) {
			Crashlytics.RecordCustomException("AnalyticsManager.SendEvent()", e.Message, e.StackTrace);
		}
	}

	#endregion
}

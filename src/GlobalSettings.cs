using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// Settings the server sends as PlayFab title data (PlayfabConnection.UpdateTitleData calls
/// ParsePlayfab): one string per key. Each Category is the key of an integer value; other keys
/// hold text, often JSON ("liveEvents", "gardenSettings", "dailyRewardContent"...). A key the
/// server has not sent reads as 0 or as the caller's default. OnUpdate fires after each update.
/// </summary>
public static class GlobalSettings
{
	public enum Category
	{
		AD_HEAL_TIME,
		AD_PARADROP_EXP,
		AD_PARADROP_MAX,
		AD_PARADROP_MIN,
		CARD_PACK_COST,
		CUPID_DELAY,
		CUPID_REWARD_MAX,
		CUPID_REWARD_MIN,
		GEM_RANGE_1,
		GEM_RANGE_2,
		GEM_RANGE_3,
		GEM_RANGE_4,
		GEM_RANGE_5,
		GEM_RANGE_6,
		GEM_RANGE_7,
		INSTANT_BUY_FACTOR,
		INSTANT_BUY_MAX,
		INSTANT_BUY_MIN,
		LABOR_MAX_DURATION,
		RESOURCE_FACTOR_COAL,
		RESOURCE_FACTOR_FOOD,
		RESOURCE_FACTOR_METAL,
		RESOURCE_FACTOR_ROPE,
		RESOURCE_FACTOR_STONE,
		RESOURCE_FACTOR_WOOD,
		RESOURCE_RANGE_1,
		RESOURCE_RANGE_2,
		RESOURCE_RANGE_3,
		RESOURCE_RANGE_4,
		RESOURCE_RANGE_5,
		RESOURCE_RANGE_6,
		RESOURCE_RANGE_7,
		RUSH_CONFIRM_THRESHOLD,
		RUSH_FACTOR_1,
		RUSH_FACTOR_2,
		RUSH_FACTOR_3,
		RUSH_HALF_COST,
		RUSH_RANGE_1,
		RUSH_RANGE_2,
		RUSH_RANGE_3,
		SEARCH_GEM_BASE_AMOUNT,
		SEARCH_GEM_RANDOM_PERCENT,
		SEARCH_RESOURCE_MAX_PERCENT,
		SEARCH_RESOURCE_MIN_PERCENT,
		SEARCH_RESOURCE_RANDOM_PERCENT,
		SHOP_PERSON_BEAR,
		SHOP_PERSON_BRUNHILD,
		SHOP_PERSON_CHARON,
		SHOP_PERSON_FLAKE,
		SHOP_PERSON_HANK,
		SHOP_PERSON_JONATHAN,
		SHOP_PERSON_JOSEPH,
		SHOP_PERSON_LUCY,
		SHOP_PERSON_MONKEY,
		SHOP_PERSON_SARA,
		SHOP_PERSON_TEDDY,
		SHOP_PERSON_VOLTAIRE,
		SHOP_PERSON_WILLY,
		SHOP_TIER_1,
		SHOP_TIER_2,
		SHOP_TIER_3,
		SHOP_TIER_4,
		SHOP_TIER_5,
		SHOP_TIER_6,
		SHOP_TIER_7,
		SHOP_TIER_EXTRA_1,
		SHOP_TIER_EXTRA_2,
		SHOP_TIER_EXTRA_3,
		STEAM_ENGINE_COOLDOWN,
		STEAM_ENGINE_COST,
		STEAM_ENGINE_DURATION,
		VALUE_PACK_DISCOUNT_DELAY,
		VALUE_PACK_DISCOUNT_DURATION,
		VALUE_PACK_REPEAT_CYCLE_DELAY,
	}

	private const string AB_TEST_KEY = "abTest";
	private const string SHOP_ITEMS_HIDE_KEY = "shopItemsHide";

	private static Dictionary<string, string> values = new Dictionary<string, string>();

	public static UnityEvent OnUpdate = new UnityEvent();

	/// <summary>
	/// Ids of the shop items not to offer (title data "shopItemsHide", ids separated by commas).
	/// </summary>
	public static List<string> shopItemsHide = new List<string>();

	/// <summary>
	/// The A/B test group the server put this player in (title data "abTest"); null if none.
	/// </summary>
	public static string AbTest
	{
		get { return GetString(AB_TEST_KEY); }
	}

	/// <summary>
	/// The integer under the category's name; 0 when missing or not a number.
	/// </summary>
	public static int GetValue(Category category)
	{
		int value = 0;
		int.TryParse(GetString(category.ToString()), out value);
		return value;
	}

	public static string GetString(string key, string defaultValue = null)
	{
		string value = null;
		if (values.TryGetValue(key, out value) && value != null)
		{
			return value;
		}
		return defaultValue;
	}

	/// <summary>
	/// Replaces one value until the next update from the server; null forgets it.
	/// </summary>
	public static void SetString(string key, string value)
	{
		values[key] = value;
	}

	/// <summary>
	/// Takes the title data: every key it holds replaces the value kept so far.
	/// </summary>
	public static void ParsePlayfab(Dictionary<string, string> data)
	{
		if (data != null)
		{
			foreach (KeyValuePair<string, string> pair in data)
			{
				values[pair.Key] = pair.Value;
			}
		}

		shopItemsHide = new List<string>();
		string hidden = GetString(SHOP_ITEMS_HIDE_KEY);
		if (hidden != null)
		{
			foreach (string id in hidden.Split(','))
			{
				if (id.Trim().Length > 0)
				{
					shopItemsHide.Add(id.Trim());
				}
			}
		}

		OnUpdate.Invoke();
	}

	/// <summary>
	/// Settings from the Kongregate analytics (Swrve) resources. This build has none to read:
	/// the settings come only from the PlayFab title data.
	/// </summary>
	public static void ParseSwrve(object analytics)
	{
	}
}

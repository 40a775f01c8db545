/*
 * Tracks a daily reward streak and hands out randomized rewards. On each GlobalSettings update,
 * Process reloads the reward table from settings JSON, the player's collected day ids from saved
 * strings and today's id. Unless the tutorial is on or today's id can't be collected, it shows the
 * view with the current and next reward types. The view's Reward callback, Gain, records the day,
 * saves progress and rolls a reward from the set for the chosen type. A gap of more than one day
 * between collected ids restarts the streak.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

[System.Serializable]
public class DailyRewardSet {
	public DailyRewardItem Resource = new DailyRewardItem();
	public DailyRewardItem Gem = new DailyRewardItem();
	public DailyRewardItem Essence = new DailyRewardItem();

	public DailyRewardSet() {
	}

	/// <summary>
	/// Rolls a value between 0 and the summed chances and picks by cumulative ranges; with chances
	/// 50, 30, 20 a roll of 60 fails the Resource test and lands in Gem (50 to 80). Essence is only
	/// given when the world uses essence, otherwise Resource is returned.
	/// </summary>
	public ItemModifier Random() {
		var totalChance = Resource.Chance + Gem.Chance + Essence.Chance;
		var rollDice = UnityEngine.Random.Range(0, totalChance);
		if (rollDice <= Resource.Chance) {
			return GetResource(Resource);
		}

		if (Resource.Chance <= rollDice && rollDice <= Resource.Chance + Gem.Chance) {
			return GetResource(Gem, "resource_gem");
		}

		if (Collection.GameData.World.UseEssence) {
			return GetResource(Essence, "resource_essence");
		}

		return GetResource(Resource);
	}

	/// <summary>
	/// With no id, a random resource is paid as item.Amount percent of its max amount times the
	/// shop weight; max 200 and Amount 10 give 20 times the weight. With an id, the named resource
	/// gets item.Amount unchanged.
	/// </summary>
	private ItemModifier GetResource(DailyRewardItem item, string id =null) {
		var modifier = new ItemModifier();

		Resource resource = null;
		if (id == null) {
			resource = BuffHelper.GetRandomResource();
			modifier.Item = resource;
			modifier.Current = (modifier.Item.Amount.Max * item.Amount / 100f) * ShopManager.instance.GetResourceWeight(resource);
		} else {
			resource = Collection.GetObject<Resource>(id);
			modifier.Item = resource;
			modifier.Current = item.Amount;
		}

		return modifier;
	}
}

[System.Serializable]
public class DailyRewardContent {
	/// <summary>
	/// Each character is a digit naming the reward type for that streak day, and its length sets
	/// how many days the streak holds.
	/// </summary>
	public string Order = "0000000000";
	public List<DailyRewardSet> Rewards = new List<DailyRewardSet>();

	/// <summary>
	/// -1 marks the length as not yet computed; once cached, later changes to Order are not seen.
	/// </summary>
	private int _count = -1;
	public int Count { 
		get { 
			if (_count < 0) {
				_count = Order.Count();
			}
			return _count;
		}
	}

	public DailyRewardType GetReward(int rewardIndex) {
		// Indices past the end clamp to the last day, and a non-digit character falls back to type
		// 0.
		rewardIndex = Mathf.Min(rewardIndex, Count - 1);
		int type = 0;
		if (!int.TryParse(Order[rewardIndex].ToString(), out type)) {
			type = 0;
		}
		return (DailyRewardType)type;
	}

	public ItemModifier GainReward(DailyRewardType type) {
		// The type's integer value indexes the list, so type 2 reads Rewards[2].
		var set = Rewards[(int)type];
		return set.Random();
	}
}

[System.Serializable]
public class DailyRewardInfo {
	public int Count;
	/// <summary>
	/// Trimmed to the Order length by Collect, while Count keeps growing until a reset.
	/// </summary>
	public List<int> Collected = new List<int>();
}
	
public class DailyRewardManager : MonoBehaviour {
	private const string DAILY_REWARD_KEY = "dailyReward";
	private DailyRewardContent content = new DailyRewardContent();
	private DailyRewardInfo info = new DailyRewardInfo();
	private int dailyId;

	private void Awake()	{
		GlobalSettings.OnUpdate.AddListener(Process);
	}

	private void Process() {
		Load();

		if (Collection.GameData.Tutorial.Enabled) {
			return;
		}

		Log.log(this, "current daily id: {0}", dailyId);

		if (!CanCollect(dailyId)) {
			Log.log(this, "can't collect");
			return;
		}

		var reset = CanReset(dailyId);
		var click = CurrentReward(dailyId);
		var next = NextReward(dailyId);

		// Clearing the delegate first keeps repeated Process calls from registering Gain more than
		// once.
		DailyRewardView.instance.Reward = null;
		DailyRewardView.instance.Reward += Gain;
		DailyRewardView.instance.Show(reset ? 0 : info.Count, click, next);
	}

	private void Load() {
		Log.log(this, GlobalSettings.GetString("dailyRewardContent"));
		JsonUtility.FromJsonOverwrite(GlobalSettings.GetString("dailyRewardContent"), content);

		if (Collection.GameData.Settings.Strings.ContainsKey(DAILY_REWARD_KEY)) {
			var json = Collection.GameData.Settings.Strings[DAILY_REWARD_KEY];
			JsonUtility.FromJsonOverwrite(json, info);
		}

		var id = GlobalSettings.GetString("dailyRewardId");
		// A failed parse leaves dailyId at 0.
		int.TryParse(id, out dailyId);
	}

	private void Save() {
		var json = JsonUtility.ToJson(info);
		
		if (Collection.GameData.Settings.Strings.ContainsKey(DAILY_REWARD_KEY)) {
			Collection.GameData.Settings.Strings[DAILY_REWARD_KEY] = json;
		} else {
			Collection.GameData.Settings.Strings.Add(DAILY_REWARD_KEY, json);
		}
	}

	public ItemModifier Gain(DailyRewardType type) {
		// Collect ignores an id already collected or older than the newest, yet a reward is still
		// rolled and returned.
		Collect(dailyId);

		Save();
		var modifier = content.GainReward(type);
		return modifier;
	}

	private DailyRewardType Reward(int id, int offset) {
		var reset = CanReset(id);
		// Three collected ids give current index 3 and next index 4, both clamped to the last day;
		// a pending reset starts from 0.
		var count = reset ? 0 : info.Collected.Count;
		count += offset;

		count = Mathf.Min(count, content.Count - 1);

		return content.GetReward(count);
	}

	public DailyRewardType CurrentReward(int id) {
		return Reward(id, 0);
	}

	public DailyRewardType NextReward(int id) {
		return Reward(id, 1);
	}
		
	public bool CanReset(int id) {
		var count = info.Collected.Count;
		// Compares with the last added id: last 5 and id 7 resets, id 6 continues.
		return count > 0 && (id - info.Collected[count - 1]) > 1;
	}

	public bool CanCollect(int id) {
		var maxId = MaxId();
		// Ids below the highest collected are refused, so missed days can't be filled in later.
		if (maxId > id) {
			return false;
		}

		return !info.Collected.Contains(id);
	}

	public void Collect(int id) {
		if (!CanCollect(id)) {
			return;
		}

		if (CanReset(id)) {
			info.Collected.Clear();
			info.Count = 0;
		}

		info.Collected.Add(id);
		info.Count++;

		// Keeps only the most recent ids, one per Order day.
		while (info.Collected.Count > content.Count) {
			info.Collected.RemoveAt(0);
		}

		Log.log(this, JsonUtility.ToJson(info));
	}

	public int MaxId() {
		if (info.Collected.Count == 0) return 0;
		if (info.Collected.Count == 1) return info.Collected[0];
		return info.Collected.Aggregate((i1, i2) => {	
			return i1 > i2 ? i1 : i2;
		});
	}

	public int FakeId(int offset = 1) {
		var maxId = MaxId();
		return maxId + offset;
	}
}

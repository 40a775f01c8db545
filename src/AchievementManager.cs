/*
 * Tracks tiered in-game achievements and their saved progress. A single persistent
 * AchievementManager builds the fixed catalogue once both its Start and the static Init have run,
 * then restores counters from Collection.GameData.Achievements, falling back once to an older
 * binary save file. Gameplay code reports events through the static TriggerEvent, which passes
 * them to every Achievement; each one matching the event type and target raises its counter and
 * notifies listeners through OnUpdate. While enabled, a coroutine pushes the whole list to Google
 * Play every 60 seconds, and ClaimReward pushes at once. Save turns the list back into
 * AchievementInfo records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fabric.Crashlytics;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.IO;
using UnityEngine.Events;
using DriftwoodIsland.Data;
using static DriftwoodIsland.Data.Collection;

public class AchievementManager : MonoBehaviour
{
	/// <summary>
	/// Full path of the older binary save file, set in Awake; LegacyLoad reads it and Delete
	/// removes it together with a ".temp" sibling.
	/// </summary>
	private string saveFile;
	/// <summary>
	/// Static so that an Init call made before any manager has started is remembered; InitInternal
	/// runs only when this flag and instance are both set.
	/// </summary>
	private static bool initRequest = false;
	/// <summary>
	/// Set by LegacyLoad when reading the old file throws; Load then keeps the old file instead of
	/// deleting it.
	/// </summary>
	private bool legacyLoadFailed = false;
	
	/// <summary>
	/// The first manager to reach Start; the static TriggerEvent, the coroutine and ClaimReward all
	/// go through it, so it must be set before events are reported.
	/// </summary>
	public static AchievementManager instance;
	/// <summary>
	/// Readonly fixes only the reference; InitInternal fills the contents, with each tier added
	/// after the tier it depends on.
	/// </summary>
	public readonly List<Achievement> achievements = new List<Achievement>();
	
	void Awake()
	{
		// Set here, before Start, because the Load call made from InitInternal can reach
		// LegacyLoad and Delete, which both use this path.
		saveFile = Application.persistentDataPath + "/Achievements.save";
	}
	
	void OnEnable()
	{
		// Started by name so OnDisable can stop it by the same name; the loop waits 60 seconds
		// before its first push.
		StartCoroutine("SubmitAchievementsCoroutine");
	}
	
	void OnDisable()
	{
		StopCoroutine("SubmitAchievementsCoroutine");
	}
	
	void Start()
	{
		// A later manager leaves the existing instance in place and builds no catalogue of its
		// own.
		if(instance != null) return;
		
		instance = this;
		DontDestroyOnLoad(gameObject);
		
		// Runs after instance is set, since InitInternal returns early without it.
		InitInternal();
	}
	
	public static void Init()
	{
		// Whichever of Init and Start comes second triggers the build: if Init comes first it only
		// sets this flag and Start later finds it set; if Start comes first InitInternal returns
		// early until Init arrives.
		initRequest = true;
		
		if (instance != null)
			instance.InitInternal();
	}
	
	private void InitInternal()
	{
		if (instance == null || !initRequest)
			return;
		
		// Holds the previous tier so each new tier can name it as its display condition; the
		// assignment happens after the object initializer, so the next tier's constructor sees the
		// initialized ids.
		Achievement lastAchievement;
		
		// Each chain has three tiers. Tier 1 has no display condition and sets its own title,
		// description and finish ids; tiers 2 and 3 point to the tier before, so they are visible
		// only once it is completed and claimed, and their constructor copies its title and
		// description ids. For example, hefty_eater_2 gets title 215 and description 216 from tier
		// 1. Tiers 1 and 2 hide once completed and claimed, while tier 3 passes false and stays
		// listed.
		achievements.Add(lastAchievement = new Achievement("achievement_hefty_eater_1", EventTrigger.COLLECT, "resource_food", 500, null, true) { titleTranslationId = 215, descriptionTranslationId = 216, finishtranslationId = 217, stars = 0, starsCompleted = 1, reward = 5 });
		achievements.Add(lastAchievement = new Achievement("achievement_hefty_eater_2", EventTrigger.COLLECT, "resource_food", 2500, lastAchievement, true) { stars = 1, starsCompleted = 2, reward = 10 });
		achievements.Add(lastAchievement = new Achievement("achievement_hefty_eater_3", EventTrigger.COLLECT, "resource_food", 10000, lastAchievement, false) { stars = 2, starsCompleted = 3, reward = 20 });
		
		achievements.Add(lastAchievement = new Achievement("achievement_logroller_1", EventTrigger.COLLECT, "resource_wood", 500, null, true) { titleTranslationId = 218, descriptionTranslationId = 219, finishtranslationId = 220, stars = 0, starsCompleted = 1, reward = 5 });
		achievements.Add(lastAchievement = new Achievement("achievement_logroller_2", EventTrigger.COLLECT, "resource_wood", 2500, lastAchievement, true) { stars = 1, starsCompleted = 2, reward = 10 });
		achievements.Add(lastAchievement = new Achievement("achievement_logroller_3", EventTrigger.COLLECT, "resource_wood", 10000, lastAchievement, false) { stars = 2, starsCompleted = 3, reward = 20 });
		
		achievements.Add(lastAchievement = new Achievement("achievement_tailor_1", EventTrigger.COLLECT, "resource_rope", 500, null, true) { titleTranslationId = 221, descriptionTranslationId = 222, finishtranslationId = 223, stars = 0, starsCompleted = 1, reward = 5 });
		achievements.Add(lastAchievement = new Achievement("achievement_tailor_2", EventTrigger.COLLECT, "resource_rope", 2500, lastAchievement, true) { stars = 1, starsCompleted = 2, reward = 10 });
		achievements.Add(lastAchievement = new Achievement("achievement_tailor_3", EventTrigger.COLLECT, "resource_rope", 10000, lastAchievement, false) { stars = 2, starsCompleted = 3, reward = 20 });
		
		achievements.Add(lastAchievement = new Achievement("achievement_chiseler_1", EventTrigger.COLLECT, "resource_stone", 500, null, true) { titleTranslationId = 224, descriptionTranslationId = 225, finishtranslationId = 226, stars = 0, starsCompleted = 1, reward = 5 });
		achievements.Add(lastAchievement = new Achievement("achievement_chiseler_2", EventTrigger.COLLECT, "resource_stone", 2500, lastAchievement, true) { stars = 1, starsCompleted = 2, reward = 10 });
		achievements.Add(lastAchievement = new Achievement("achievement_chiseler_3", EventTrigger.COLLECT, "resource_stone", 10000, lastAchievement, false) { stars = 2, starsCompleted = 3, reward = 20 });
		
		achievements.Add(lastAchievement = new Achievement("achievement_miner_1", EventTrigger.COLLECT, "resource_coal", 500, null, true) { titleTranslationId = 227, descriptionTranslationId = 228, finishtranslationId = 229, stars = 0, starsCompleted = 1, reward = 5 });
		achievements.Add(lastAchievement = new Achievement("achievement_miner_2", EventTrigger.COLLECT, "resource_coal", 2500, lastAchievement, true) { stars = 1, starsCompleted = 2, reward = 10 });
		achievements.Add(lastAchievement = new Achievement("achievement_miner_3", EventTrigger.COLLECT, "resource_coal", 10000, lastAchievement, false) { stars = 2, starsCompleted = 3, reward = 20 });
		
		achievements.Add(lastAchievement = new Achievement("achievement_gold_digger_1", EventTrigger.COLLECT, "resource_metal", 500, null, true) { titleTranslationId = 230, descriptionTranslationId = 231, finishtranslationId = 232, stars = 0, starsCompleted = 1, reward = 5 });
		achievements.Add(lastAchievement = new Achievement("achievement_gold_digger_2", EventTrigger.COLLECT, "resource_metal", 2500, lastAchievement, true) { stars = 1, starsCompleted = 2, reward = 10 });
		achievements.Add(lastAchievement = new Achievement("achievement_gold_digger_3", EventTrigger.COLLECT, "resource_metal", 10000, lastAchievement, false) { stars = 2, starsCompleted = 3, reward = 20 });
		
		achievements.Add(lastAchievement = new Achievement("achievement_brawler_1", EventTrigger.FIGHT_WIN, "person_badger", 1, null, true) { titleTranslationId = 233, descriptionTranslationId = 234, finishtranslationId = 235, stars = 0, starsCompleted = 1, reward = 15 });
		// The target differs per tier here; the object initializer runs after the constructor, so
		// 236 replaces the description 234 copied from tier 1, while title 233 is kept.
		achievements.Add(lastAchievement = new Achievement("achievement_brawler_2", EventTrigger.FIGHT_WIN, "person_crab", 1, lastAchievement, true) { descriptionTranslationId = 236, finishtranslationId = 237, stars = 1, starsCompleted = 2, reward = 30 });
		achievements.Add(lastAchievement = new Achievement("achievement_brawler_3", EventTrigger.FIGHT_WIN, "person_tiger", 1, lastAchievement, false) { descriptionTranslationId = 238, finishtranslationId = 239, stars = 2, starsCompleted = 3, reward = 50 });
		
		achievements.Add(lastAchievement = new Achievement("achievement_adventurer_1", EventTrigger.COMPLETE_EXPLORE, "explore_palms", 1, null, true) { titleTranslationId = 240, descriptionTranslationId = 241, finishtranslationId = 242, stars = 0, starsCompleted = 1, reward = 15 });
		achievements.Add(lastAchievement = new Achievement("achievement_adventurer_2", EventTrigger.COMPLETE_EXPLORE, "explore_plains", 1, lastAchievement, true) { descriptionTranslationId = 243, finishtranslationId = 244, stars = 1, starsCompleted = 2, reward = 30 });
		achievements.Add(lastAchievement = new Achievement("achievement_adventurer_3", EventTrigger.COMPLETE_EXPLORE, "explore_reef", 1, lastAchievement, false) { descriptionTranslationId = 245, finishtranslationId = 246, stars = 2, starsCompleted = 3, reward = 50 });
		
		achievements.Add(lastAchievement = new Achievement("achievement_architect_1", EventTrigger.COMPLETE_BUILD, "build", 5, null, true) { titleTranslationId = 247, descriptionTranslationId = 248, finishtranslationId = 249, stars = 0, starsCompleted = 1, reward = 5 });
		achievements.Add(lastAchievement = new Achievement("achievement_architect_2", EventTrigger.COMPLETE_BUILD, "build", 10, lastAchievement, true) { stars = 1, starsCompleted = 2, reward = 10 });
		achievements.Add(lastAchievement = new Achievement("achievement_architect_3", EventTrigger.COMPLETE_BUILD, "build", 100, lastAchievement, false) { stars = 2, starsCompleted = 3, reward = 30 });
		
		// A null filter makes these tiers count the event for any target id.
		achievements.Add(lastAchievement = new Achievement("achievement_taskmaster_1", EventTrigger.PERFORM_TASK, null, 100, null, true) { titleTranslationId = 250, descriptionTranslationId = 251, finishtranslationId = 252, stars = 0, starsCompleted = 1, reward = 2 });
		achievements.Add(lastAchievement = new Achievement("achievement_taskmaster_2", EventTrigger.PERFORM_TASK, null, 1000, lastAchievement, true) { stars = 1, starsCompleted = 2, reward = 10 });
		achievements.Add(lastAchievement = new Achievement("achievement_taskmaster_3", EventTrigger.PERFORM_TASK, null, 10000, lastAchievement, false) { stars = 2, starsCompleted = 3, reward = 20 });
		
		achievements.Add(lastAchievement = new Achievement("achievement_part_role_1", EventTrigger.FIND_PART, "part", 10, null, true) { titleTranslationId = 253, descriptionTranslationId = 254, finishtranslationId = 255, stars = 0, starsCompleted = 1, reward = 15 });
		achievements.Add(lastAchievement = new Achievement("achievement_part_role_2", EventTrigger.FIND_PART, "part", 30, lastAchievement, true) { stars = 1, starsCompleted = 2, reward = 30 });
		achievements.Add(lastAchievement = new Achievement("achievement_part_role_3", EventTrigger.FIND_PART, "part", 80, lastAchievement, false) { stars = 2, starsCompleted = 3, reward = 50 });
		
		achievements.Add(lastAchievement = new Achievement("achievement_chum_1", EventTrigger.HAVE_FRIEND, null, 1, null, true) { titleTranslationId = 256, descriptionTranslationId = 257, finishtranslationId = 258, stars = 0, starsCompleted = 1, reward = 15 });
		achievements.Add(lastAchievement = new Achievement("achievement_chum_2", EventTrigger.HAVE_FRIEND, null, 3, lastAchievement, true) { stars = 1, starsCompleted = 2, reward = 30 });
		achievements.Add(lastAchievement = new Achievement("achievement_chum_3", EventTrigger.HAVE_FRIEND, null, 10, lastAchievement, false) { stars = 2, starsCompleted = 3, reward = 50 });
		
		achievements.Add(lastAchievement = new Achievement("achievement_toolsmith_1", EventTrigger.BUILD_TOOL, null, 5, null, true) { titleTranslationId = 259, descriptionTranslationId = 260, finishtranslationId = 261, stars = 0, starsCompleted = 1, reward = 5 });
		achievements.Add(lastAchievement = new Achievement("achievement_toolsmith_2", EventTrigger.BUILD_TOOL, null, 15, lastAchievement, true) { stars = 1, starsCompleted = 2, reward = 10 });
		achievements.Add(lastAchievement = new Achievement("achievement_toolsmith_3", EventTrigger.BUILD_TOOL, null, 40, lastAchievement, false) { stars = 2, starsCompleted = 3, reward = 20 });
		
		achievements.Add(lastAchievement = new Achievement("achievement_healer_1", EventTrigger.HEAL, null, 3, null, true) { titleTranslationId = 262, descriptionTranslationId = 263, finishtranslationId = 264, stars = 0, starsCompleted = 1, reward = 5 });
		achievements.Add(lastAchievement = new Achievement("achievement_healer_2", EventTrigger.HEAL, null, 10, lastAchievement, true) { stars = 1, starsCompleted = 2, reward = 10 });
		achievements.Add(lastAchievement = new Achievement("achievement_healer_3", EventTrigger.HEAL, null, 30, lastAchievement, false) { stars = 2, starsCompleted = 3, reward = 20 });
		
		achievements.Add(lastAchievement = new Achievement("achievement_consumer_1", EventTrigger.CONSUME_PEARL, null, 3, null, true) { titleTranslationId = 265, descriptionTranslationId = 266, finishtranslationId = 267, stars = 0, starsCompleted = 1, reward = 5 });
		achievements.Add(lastAchievement = new Achievement("achievement_consumer_2", EventTrigger.CONSUME_PEARL, null, 30, lastAchievement, true) { stars = 1, starsCompleted = 2, reward = 10 });
		achievements.Add(lastAchievement = new Achievement("achievement_consumer_3", EventTrigger.CONSUME_PEARL, null, 100, lastAchievement, false) { stars = 2, starsCompleted = 3, reward = 20 });
		
		// Shares the "build" target with the architect chain but uses a different event type, so
		// the two chains count separately.
		achievements.Add(lastAchievement = new Achievement("achievement_developer_1", EventTrigger.UPGRADE, "build", 10, null, true) { titleTranslationId = 268, descriptionTranslationId = 269, finishtranslationId = 270, stars = 0, starsCompleted = 1, reward = 5 });
		achievements.Add(lastAchievement = new Achievement("achievement_developer_2", EventTrigger.UPGRADE, "build", 30, lastAchievement, true) { stars = 1, starsCompleted = 2, reward = 10 });
		achievements.Add(lastAchievement = new Achievement("achievement_developer_3", EventTrigger.UPGRADE, "build", 50, lastAchievement, false) { stars = 2, starsCompleted = 3, reward = 20 });
		
		achievements.Add(lastAchievement = new Achievement("achievement_hunt_1", EventTrigger.HUNT, null, 10, null, true) { titleTranslationId = 671, descriptionTranslationId = 672, finishtranslationId = 673, stars = 0, starsCompleted = 1, reward = 25 });
		achievements.Add(lastAchievement = new Achievement("achievement_hunt_2", EventTrigger.HUNT, null, 20, lastAchievement, true) { stars = 1, starsCompleted = 2, reward = 100 });
		achievements.Add(lastAchievement = new Achievement("achievement_hunt_3", EventTrigger.HUNT, null, 30, lastAchievement, false) { stars = 2, starsCompleted = 3, reward = 500 });		
		
		// Restores saved counters only after the whole catalogue exists, because Load matches
		// entries by id and skips ids it cannot find.
		Load(Collection.GameData.Achievements);
	}
	
	public void SubmitAchievements()
	{
		// Without a Google Play connection nothing is pushed or queued; the next timer tick or
		// claim tries again.
		GoogleplayConnection connection = SocialManager.GetConnection<GoogleplayConnection>();
		if (connection != null)
		{
			// Pushes the whole list, including tiers that are not yet visible.
			connection.AchievementsPush(achievements);
		}
	}
	
	IEnumerator SubmitAchievementsCoroutine()
	{
		// One WaitForSeconds object is reused for every tick.
		WaitForSeconds wait = new WaitForSeconds(60);
		
		while (true)
		{
			yield return wait;
			// Goes through the static instance rather than this component.
			instance.SubmitAchievements();
		}
	}
	
	/// <summary>
	/// Requires instance to be set. Each event goes to every achievement, including tiers not yet
	/// visible, so all tiers of a chain count at once: collecting 600 food leaves hefty_eater_1 at
	/// 600 of 500 (complete), tier 2 at 600 of 2500 and tier 3 at 600 of 10000. With increment
	/// false, AMOUNT is a running total rather than a step.
	/// </summary>
	public static void TriggerEvent(EventTrigger EVENT, string TARGET_ID = null, float AMOUNT = 1, bool increment = true)
	{
		bool any = false;
		for (int i=0; i<instance.achievements.Count; i++)
		{
			any |= instance.achievements[i].TriggerEvent(EVENT, TARGET_ID, AMOUNT, increment);
		}
	}
	
	/// <summary>
	/// Linear search by exact id; returns the first match or null.
	/// </summary>
	public Achievement GetAchievement(string ID)
	{
		foreach(Achievement achievement in achievements)
		{
			if (achievement.id == ID) return achievement;
		}
		
		return null;
	}
	
	/// <summary>
	/// One record per achievement, in catalogue order, holding only the id, counter and claimed
	/// flag.
	/// </summary>
	public List<AchievementInfo> Save()
	{
		var data = new List<AchievementInfo>();
		foreach(Achievement achievement in achievements) {
			data.Add(achievement.GetData());
		}
		return data;
	}
	
	/// <summary>
	/// A null list is treated as empty, so it also leads to the legacy conversion.
	/// </summary>
	public void Load(List<AchievementInfo> list)
	{
		if (list == null)
		{
			list = new List<AchievementInfo>();
		}

		// An empty list means nothing has been saved in the new format yet. In that case the old
		// save file is converted into GameData.Achievements and, if it was read without error,
		// removed, so the conversion happens only once.
		if (list.Count == 0)
		{
			// Legacy records are added to Collection.GameData.Achievements; they reach the loop
			// below only when list is that same object, as in the call from InitInternal with a
			// non-null list.
			LegacyLoad();
			// A missing old file does not count as a failure, so Delete still runs; File.Delete
			// does not throw when the file does not exist.
			if (!legacyLoadFailed)
				Delete();
		}

		foreach (AchievementInfo info in list)
		{
			Achievement achievement = GetAchievement(info.Id);
			// Saved ids with no matching achievement are skipped; achievements without a saved
			// record keep counter 0.
			if(achievement == null) continue;
			
			achievement.SetData(info);
		}
	}
	
	public void LegacyLoad()
	{
		// Reset on each call so a failure from an earlier run does not carry over.
		legacyLoadFailed = false;
		try
		{
			if (File.Exists(saveFile))
			{
				using (Stream stream = File.Open(saveFile, FileMode.Open))
				{
					BinaryFormatter formatter = new BinaryFormatter();
					// The binder resolves each stored type name against the executing assembly, so
					// data written under another assembly version can still bind.
					formatter.Binder = new VersionDeserializationBinder();
					
					AchievementsData loadData = (AchievementsData)formatter.Deserialize(stream);
					stream.Close();
					Debug.Log(loadData != null);
					// If the stored list failed to deserialize, AchievementsData leaves data null
					// and this loop throws, which the catch below turns into a failed load.
					foreach (AchievementData ach in loadData.data)
					{
						// Entries whose ids are no longer in the catalogue are dropped.
						Achievement achievement = GetAchievement(ach.id);
						if (achievement != null)
						{
							AchievementInfo info = new AchievementInfo()
							{
								Id = ach.id,
								Counter = ach.counter,
								RewardClaimed = ach.rewardClaimed
							};
							Collection.GameData.Achievements.Add(info);
						}
					}
				}
			}
			else
			{
				Debug.LogWarning("No Achievements SAVEFILE");
			}
		}
		catch(Exception e)
		{
			// Records added before the throw stay in GameData; the flag makes Load keep the old
			// file.
			legacyLoadFailed = true;
			Crashlytics.RecordCustomException("AchievementManager.LegacyLoad", "can't load achievements from legacy file", e.StackTrace);
		}
	}
	
	public void Delete()
	{
		File.Delete(saveFile + ".temp");
		File.Delete(saveFile);
	}
}

/// <summary>
/// Listeners receive (completed, claimed). TriggerEvent sends (true, rewardClaimed) on the
/// completing call and (false, false) otherwise, ClaimReward sends (true, true), and SetData sends
/// (false, false) whatever the loaded state.
/// </summary>
public class AchievementEvent : UnityEvent<bool, bool> {}

/// <summary>
/// One tier of an achievement; the manager links tiers through displayCondition.
/// </summary>
public class Achievement
{
	public string id;
	public EventTrigger eventType;
	/// <summary>
	/// Null matches any target id.
	/// </summary>
	public string eventTargetFilter;
	/// <summary>
	/// Not clamped to counterTarget; it keeps any overshoot from the completing event.
	/// </summary>
	public float counter;
	public float counterTarget = 1;
	
	/// <summary>
	/// The previous tier; this tier is visible only after that one is completed and claimed.
	/// </summary>
	public Achievement displayCondition;
	public bool hideCompleted = false;
	
	public int titleTranslationId;
	public int descriptionTranslationId;
	/// <summary>
	/// Not copied from the display condition, so later tiers that do not set it keep 0.
	/// </summary>
	public int finishtranslationId;
	
	public int stars;
	public int starsCompleted;
	
	public int reward;
	public bool rewardClaimed; // SAVE
	
	public AchievementEvent OnUpdate = new AchievementEvent();

	public Achievement(string ID, EventTrigger EVENT, string EVENT_FILTER, int TARGET, Achievement DISPLAY_CONDITION, bool HIDE_COMPLETED)
	{
		id = ID;
		eventType = EVENT;
		eventTargetFilter = EVENT_FILTER;
		
		counterTarget = TARGET;
	
		displayCondition = DISPLAY_CONDITION;
		hideCompleted = HIDE_COMPLETED;
	
		// Only the title and description ids are copied; values set in an object initializer,
		// which runs after this constructor, replace them.
		if (displayCondition != null)
		{
			titleTranslationId = displayCondition.titleTranslationId;
			descriptionTranslationId = displayCondition.descriptionTranslationId;
		}
	}
	
	public bool IsUnlocked
	{
		get
		{
			// The counter starts at 0 and TriggerEvent never lowers it, so this is false only for
			// a negative loaded counter.
			return counter >= 0;
		}
	}
	
	public bool IsCompleted
	{
		get
		{
			return counter >= counterTarget;
		}
	}
	
	public bool IsClaimed
	{
		get
		{
			return rewardClaimed;
		}
	}
	
	public float Progress
	{
		get
		{
			// For example, 600 of 2500 gives 0.24, and an overshoot such as 600 of 500 clamps to
			// 1.
			return Mathf.Clamp01(counter / counterTarget);
		}
	}
	
	public void ClaimReward()
	{
		// Ignores calls before completion or after a claim, so repeated calls change nothing and
		// push nothing.
		if(rewardClaimed || counter < counterTarget) return;
		
		rewardClaimed = true;
		
		OnUpdate.Invoke(true, true);
		
		// Pushes straight away instead of waiting for the 60-second timer; needs the manager
		// instance to exist.
		AchievementManager.instance.SubmitAchievements();
	}
	
	public bool IsVisible
	{
		get
		{
			// Tiers built with hideCompleted disappear only once they are both completed and
			// claimed.
			if(counter >= counterTarget && hideCompleted && rewardClaimed) return false;
			
			if(displayCondition != null)
			{
				if(!displayCondition.IsCompleted || !displayCondition.IsClaimed) return false;
			}
			
			return true;
		}
	}
	
	/// <summary>
	/// Returns true only for the call that completes the tier. After that, the first check rejects
	/// every call, so a completed counter no longer moves.
	/// </summary>
	public bool TriggerEvent(EventTrigger EVENT, string TARGET_ID, float AMOUNT, bool increment = true)
	{
		// already complete
		if (counter >= counterTarget)
			return false;

		// wrong event or target
		if (eventType != EVENT ||
			(eventTargetFilter != null && TARGET_ID != eventTargetFilter))
			return false;
		
		// With increment, AMOUNT is added: 2 plus 1 gives 3. Without it, AMOUNT is a total:
		// counter 2 with AMOUNT 3 gives 3, and a later AMOUNT of 1 leaves 3. Math.Max keeps the
		// counter from falling, even for a negative AMOUNT.
		counter = Math.Max(counter, (increment ? counter : 0) + AMOUNT);
		
		if (counter >= counterTarget)
		{
			// A tier with no reward is marked claimed on completion, which also makes the next
			// tier visible at once.
			if (reward == 0)
			{
				rewardClaimed = true;
			}
			
			OnUpdate.Invoke(true, rewardClaimed);
			return true;
		}
		else
		{
			OnUpdate.Invoke(false, false);
			return false;
		}
	}
	
	public void SetData(AchievementInfo DATA)
	{
		// Overwrites the counter without checks; a loaded counter at or past the target makes
		// TriggerEvent ignore later events.
		counter = DATA.Counter;
		rewardClaimed = DATA.RewardClaimed;
		
		OnUpdate.Invoke(false, false);
	}
	
	public AchievementInfo GetData()
	{
		AchievementInfo info = new AchievementInfo()
		{
			Id = id,
			Counter = counter,
			RewardClaimed = rewardClaimed
		};
		
		return info;
	}
}

/// <summary>
/// Layout of the older binary save, which only LegacyLoad reads.
/// </summary>
[Serializable]
public class AchievementsData : ISerializable
{
	/// <summary>
	/// Set when the "data" entry cannot be read; data then stays null.
	/// </summary>
	public bool error;
	public List<AchievementData> data;

	public AchievementsData(List<AchievementData> DATA)
	{
		data = DATA;
	}
	
	/// <summary>
	/// Called by the formatter during deserialization; it logs read failures instead of throwing.
	/// </summary>
	public AchievementsData(SerializationInfo info, StreamingContext ctxt)
	{
		try
		{
			data = (List<AchievementData>)info.GetValue("data", typeof(List<AchievementData>));
		}
		catch(Exception e)
		{
			Debug.LogException(e);
			error = true;
		}
	}
	
	public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
	{
		// Writes the list under the same "data" key that the deserializing constructor reads.
		info.AddValue("data", data);
	}
}

/// <summary>
/// Used by LegacyLoad.
/// </summary>
public sealed class VersionDeserializationBinder : SerializationBinder
{
	public VersionDeserializationBinder() {}
	public override Type BindToType(string assemblyName, string typeName)
	{
		// Ignores the stored assembly name and substitutes the executing assembly's full name, so
		// type names still resolve after its version changes. Returns null when either name is
		// empty, and Type.GetType also returns null when no such type is found.
		if (!String.IsNullOrEmpty(assemblyName) && !String.IsNullOrEmpty(typeName)) {
			return Type.GetType(String.Format("{0}, {1}", typeName, System.Reflection.Assembly.GetExecutingAssembly().FullName));
		}
		
		return null;
	}
}

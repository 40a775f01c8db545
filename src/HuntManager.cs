/*
 * Runs a repeating timed hunt. Each hunt is a generated explore location tied to a random enemy,
 * with one story per tier and a weighted random reward. Start subscribes to the story reader,
 * global settings updates and the hourglass check. Each hourglass check restarts WaitForGameLoad,
 * which waits for the game and the parsed settings, runs a one-time unlock gate if needed, then
 * calls Load. Load raises onDataLoad, whose handler stores the data and calls Process to reuse or
 * spawn the explore. A one-second Tick loop then rebuilds the HuntState from the saved start and
 * end times, and story-completion callbacks advance the tier or the level. All of this shares the
 * static instance and the static events.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using System.Xml;
using System.Collections.Generic;
using TMPro;
using Fabric.Crashlytics;

/// <summary>
/// UnityEvent carrying HuntData, marked serializable so Unity can serialize it; used for the load,
/// save and change notifications below.
/// </summary>
[System.Serializable]
public class HuntDataEvent : UnityEvent<HuntData>
{
}

/// <summary>
/// UnityEvent carrying HuntState; its only instance is the public onStateChange.
/// </summary>
[System.Serializable]
public class HuntStateEvent : UnityEvent<HuntState>
{
}


/// <summary>
/// The static members reach the instance set in Awake, so calling any of them before a HuntManager
/// has awakened dereferences null and throws.
/// </summary>
public class HuntManager : MonoBehaviour {

	/// <summary>
	/// Set in Awake; if more than one HuntManager exists, the last one to awaken wins.
	/// </summary>
	private static HuntManager instance;

	/// <summary>
	/// Parsed by UpdateSettings and null until a parse succeeds; WaitForGameLoad does not continue
	/// past CheckSettings while this is null.
	/// </summary>
	private HuntSettings _settings = null;
	/// <summary>
	/// Set only through OnDataLoad, so Tick and UniqueKills treat null as "nothing loaded yet".
	/// </summary>
	private HuntData _data = null;

	[SerializeField]
	private bool isOnline = true;
	[SerializeField]
	private float unlockPercent = 0.2f;
	/// <summary>
	/// Id of the explore whose discover progress opens the first-time gate in WaitForGameLoad.
	/// </summary>
	[SerializeField]
	private string unlockLocationId;
	/// <summary>
	/// Object ids unlocked once, when the first-time gate opens.
	/// </summary>
	[SerializeField]
	private List<string> unlockAllLocations = new List<string>();

	/// <summary>
	/// GenerateReward picks a Part reward id from this list with a uniform random index, so the
	/// list must not be empty while Part rewards can be rolled.
	/// </summary>
	[SerializeField]
	private List<string> rewardParts = new List<string>();

	/// <summary>
	/// The hunt explore currently on the map, or null after Despawn; Process adopts an existing one
	/// from the collection before spawning.
	/// </summary>
	private DriftwoodIsland.Data.HuntExplore _huntExplore;

	/// <summary>
	/// Rebuilt from _data on every Tick.
	/// </summary>
	private HuntState _state = HuntState.Offline;

	private static HuntDataEvent onDataLoad = new HuntDataEvent();
	private static HuntDataEvent onDataSave = new HuntDataEvent();
	private static HuntDataEvent onDataChange = new HuntDataEvent();
	/// <summary>
	/// Public so other code can follow the hunt; invoked by Spawn and by every Tick that does not
	/// end the hunt.
	/// </summary>
	public static HuntStateEvent onStateChange = new HuntStateEvent();

	/// <summary>
	/// One key with two stores: UpdateSettings reads HuntSettings JSON under it from
	/// GlobalSettings, while Save and Load keep HuntData JSON under it in the game data's settings
	/// strings.
	/// </summary>
	private static readonly string HUNT_SAVE_KEY = "huntSettings";

	[SerializeField]
	private TextMeshProUGUI conditionText;
	/// <summary>
	/// Resolved only while the first-time gate is pending; CheckToActivate reads it and needs it
	/// non-null.
	/// </summary>
	private DriftwoodIsland.Data.Explore conditionExplore;

	/// <summary>
	/// Handles kept so each restart can stop the old coroutines first, leaving at most one wait and
	/// one tick loop running.
	/// </summary>
	private IEnumerator _waitForGameLoad = null;
	private IEnumerator _tick = null;
	private const float _tickWaitSeconds = 1f;
    
	private void Awake()
	{
		instance = this;
	}

	public static DriftwoodIsland.Data.HuntExplore GetCurrentHunt()
	{
		return instance._huntExplore;
	}
    
	public static HuntState GetState()
	{
		return instance._state;
	}

	/// <summary>
	/// Counts enemies with at least one recorded kill. For example, KillCount [0, 3, 1, 0] gives 2.
	/// Returns 0 before data is loaded.
	/// </summary>
	public static int UniqueKills
	{
		get
		{
			if(instance._data == null)
			{
				return 0;
			}

			int uniqueKills = 0;
			instance._data.KillCount.ForEach(kill => uniqueKills += kill > 0 ? 1 : 0);
			return uniqueKills;
		}
	}
    
	/// <summary>
	/// Listener for the story reader's hunt-complete event. It acts only when the finished story's
	/// location is the current hunt explore. Next advances the tier. If the hunt is not complete
	/// yet, the next tier's story is created at the same location with the same people, and the
	/// data is saved. Once Next marks the hunt complete, an achievement event gets the unique kill
	/// count. Then the level rises, the next hunt is scheduled after a cooldown, the explore is
	/// removed, and Process looks for or spawns a new one.
	/// </summary>
	private void HandleHuntStory(DriftwoodIsland.Data.Story story)
	{
		Log.log(this, "HUNT COMPLETED RECEIVED");

		if(_huntExplore != null && _huntExplore == story.Location)
		{
			Log.log(this, "hunt is done, handle it");
            
			Next();

			if(!_data.IsComplete)
			{
				// new story
				DriftwoodIsland.Data.Story st = CreateStory(_data.Level, _data.Tier, _data.Enemy.Id, story.Location, story.People);
				DriftwoodIsland.Data.Collection.AddStory(st.Id, st);
				Save(_data);
				Process();
			}
			else
			{
				AchievementManager.TriggerEvent(EventTrigger.HUNT, null,UniqueKills,false);
				// level up
				LevelUp();
				MarkTime(_data, false);
				Save(_data);
				Despawn();
				Process();
			}
		}
	}

	/// <summary>
	/// Advances one tier and keeps the tier at or above MIN_TIER. When the tier passes MAX_TIER,
	/// the hunt is marked complete, the tier is held at MAX_TIER and the kill counter of the
	/// current enemy's Uid is incremented.
	/// </summary>
	private void Next()
	{
		_data.Tier++;

		if(_data.Tier < HuntData.MIN_TIER)
		{
			_data.Tier = HuntData.MIN_TIER;
		}

		if(_data.Tier > HuntData.MAX_TIER)
		{
			_data.IsComplete = true;
			_data.Tier = HuntData.MAX_TIER;

			// increase the kill count of the defeated enemy
			while(_data.KillCount.Count-1 < _settings.Enemies.Count)
			{
				_data.KillCount.Add(0);
			}

			_data.KillCount[_data.Enemy.Uid]++;
		}
	}

	/// <summary>
	/// Starts a fresh hunt one level up at MIN_TIER, with a new random enemy for that level; there
	/// is no upper bound on the level here.
	/// </summary>
	private void LevelUp(int amount = 1)
	{
		_data.IsComplete = false;
		_data.Level += amount;
		_data.Tier = HuntData.MIN_TIER;
		_data.Enemy = _settings.RandomEnemy(_data.Level);
	}

	/// <summary>
	/// Used when a hunt expires. It drops two levels by default, so level 5 becomes 3, and clamps
	/// at MIN_LEVEL. The tier is reset and a new enemy is chosen for the lower level.
	/// </summary>
	private void LevelDown(int amount = 2)
	{
		_data.IsComplete = false;
		_data.Level -= amount;

		if(_data.Level < HuntData.MIN_LEVEL)
		{
			_data.Level = HuntData.MIN_LEVEL;
		}

		_data.Tier = HuntData.MIN_TIER;
		_data.Enemy = _settings.RandomEnemy(_data.Level);
	}

	/// <summary>
	/// An empty or missing JSON string leaves the previous settings in place. If FromJson throws,
	/// _settings is also unchanged and only the message is logged.
	/// </summary>
	private void UpdateSettings()
	{
		Log.log(this, "updating settings");
		string json = GlobalSettings.GetString(HUNT_SAVE_KEY);

		// no external settings
		if(string.IsNullOrEmpty(json) == true) 
		{
			return; 
		}

		try 
		{
			_settings = JsonUtility.FromJson<HuntSettings>(json); 

			// JsonUtility does not serialize TimeSpan, so the settings carry plain second counts
			// that are converted here; for example, 3600 becomes one hour.
			_settings.HuntCooldown = TimeSpan.FromSeconds((double) _settings._huntCooldown); 
			_settings.HuntDuration = TimeSpan.FromSeconds((double) _settings._huntDuration); 
		}
		catch( Exception e ) 
		{ 
			Log.log(this,e.Message); 
		}
	}

	/// <summary>
	/// Only listeners are wired here; the hunt itself starts when the hourglass check fires
	/// OnHourglassCheck.
	/// </summary>
	public void Start()
	{
        DriftwoodIsland.StoryManager.instance.globalStoryReader.onHuntComplete.AddListener(HandleHuntStory);
		DriftwoodIsland.StoryManager.instance.globalStoryReader.onHuntReward.AddListener(GainReward);
        GlobalSettings.OnUpdate.AddListener(UpdateSettings);

        onDataLoad.AddListener(OnDataLoad);
		onDataSave.AddListener(OnDataSave);

		DriftwoodIsland.Data.Hourglass.onHourglassCheck.AddListener(OnHourglassCheck);
	}

	/// <summary>
	/// Restarts the whole pipeline on every hourglass check: both coroutines are stopped and the
	/// wait is started again. As a result, Load runs again and _data is replaced by the saved copy.
	/// </summary>
	private void OnHourglassCheck()
	{
		if(_tick != null)
		{
			StopCoroutine(_tick);
			_tick = null;
		}

		if(_waitForGameLoad != null)
		{
			StopCoroutine(_waitForGameLoad);
			_waitForGameLoad = null;
		}

		StartCoroutine(_waitForGameLoad = WaitForGameLoad());

		// StartCoroutine returns at the coroutine's first WaitUntil, so the settings are refreshed
		// before CheckSettings is first evaluated.
		UpdateSettings();
	}

	private bool CheckSettings()
	{
		return _settings != null;
	}

	/// <summary>
	/// Polled by WaitUntil every frame. Every check must pass: the game and loader exist, the game
	/// is ready and not saving, game data is loaded with no pending upgrade, and the hourglass has
	/// been checked.
	/// </summary>
	private bool CheckCondition()
	{
		return DriftwoodIsland.Game.Instance != null &&
			DriftwoodIsland.Game.IsReady &&
			!DriftwoodIsland.Game.IsSaving &&
			DriftwoodIsland.Loader.Instance != null &&
			DriftwoodIsland.Data.Collection.IsGameDataLoaded &&
			!DriftwoodIsland.Data.Collection.DoUpgrade &&
			DriftwoodIsland.Data.Hourglass.IsChecked;
	}

	/// <summary>
	/// The first-time gate opens when the hourglass is enforced and the discover progress of the
	/// condition explore reaches 0.2.
	/// </summary>
	private bool CheckToActivate()
	{
		return DriftwoodIsland.Data.Hourglass.IsEnforced &&
			DriftwoodIsland.Logic.BaseExtension.Progress(conditionExplore.Discover.Amount) >= 0.2f;
	}

	/// <summary>
	/// Waits for the game, then for the settings. It runs the one-time gate if the world has not
	/// used hunts yet, then loads the hunt data and starts the tick loop.
	/// </summary>
	private IEnumerator WaitForGameLoad()
	{
		yield return new WaitUntil(CheckCondition);

		yield return new WaitUntil(CheckSettings);

		// this gate is used to unlock other locations of the game on the first initialization of the hunt
		if(!DriftwoodIsland.Data.Collection.GameData.World.UseHunt)
		{
			conditionExplore = DriftwoodIsland.Data.Collection.GetObject<DriftwoodIsland.Data.Explore>(unlockLocationId);

			// The hint shows the localized text with the gate explore's title, and only when it is
			// not already visible.
			if(!conditionText.gameObject.activeSelf)
			{
				conditionText.gameObject.SetActive(true);
				conditionText.text = string.Format(Localization.Get(644), conditionExplore.DescriptionInfo.Title);
			}

			// Blocks until the gate opens. Setting UseHunt afterwards keeps later checks from
			// reaching this branch. It then unlocks the listed objects, queues the intro story at
			// the collection building, and hides the hint.
			yield return new WaitUntil(CheckToActivate);
			DriftwoodIsland.Data.Collection.GameData.World.UseHunt = true;

			foreach(string id in unlockAllLocations)
			{
				DriftwoodIsland.Data.Base reveal = DriftwoodIsland.Data.Collection.GetObject(id);
				DriftwoodIsland.Logic.LockExtension.Unlock(reveal);
			}

			DriftwoodIsland.Data.Build collectionBuilding = DriftwoodIsland.Data.Collection.GetObject<DriftwoodIsland.Data.Build>("build_collection");
			DriftwoodIsland.Logic.Commands.CreateStory("story_hunt_intro",collectionBuilding,null,1f);
			if(conditionText.gameObject.activeSelf)
			{
				conditionText.gameObject.SetActive(false);
			}
		}
		else if(conditionText.gameObject.activeSelf)
		{
			conditionText.gameObject.SetActive(false);
		}
		Load();

		// Any tick loop still running is stopped, so the new loop is the only one.
		if(_tick != null)
		{
			StopCoroutine(_tick);
			_tick = null;
		}

		StartCoroutine(_tick = TickWait());
	}

	/// <summary>
	/// Tick runs right away and then once per interval. A single WaitForSeconds instance is reused
	/// for every wait.
	/// </summary>
	private IEnumerator TickWait()
	{
		WaitForSeconds waitSeconds = new WaitForSeconds(_tickWaitSeconds);

		while(true)
		{
			Tick();
			yield return waitSeconds;
		}
	}

	/// <summary>
	/// Only while waiting: moves both the start and the end earlier by the whole remaining time, so
	/// the hunt becomes due now with its duration kept. With 10 minutes remaining, both shift back
	/// 10 minutes. The save and the immediate Tick apply the new state at once.
	/// </summary>
	public static void RushFull(DriftwoodIsland.Data.ItemModifier mod)
	{
		Log.log(instance, instance._state.Type);
		if(instance._state.Type == HuntStateType.Waiting)
		{
			instance._state.Data.HuntEnd = instance._state.Data.HuntEnd.Add(instance._state.TimeRemaining.Negate());
			instance._state.Data.HuntStart = instance._state.Data.HuntStart.Add(instance._state.TimeRemaining.Negate());

			instance.Save(instance._data);
			instance.Tick();
		}
	}

	/// <summary>
	/// Same as RushFull, but shifts by half the remaining ticks (integer division). With 10 minutes
	/// remaining, 5 minutes are left afterwards.
	/// </summary>
	public static void RushHalf(DriftwoodIsland.Data.ItemModifier mod)
	{
		if(instance._state.Type == HuntStateType.Waiting)
		{
			instance._state.Data.HuntEnd = instance._state.Data.HuntEnd.AddTicks(instance._state.TimeRemaining.Negate().Ticks/2);
			instance._state.Data.HuntStart = instance._state.Data.HuntStart.AddTicks(instance._state.TimeRemaining.Negate().Ticks/2);

			instance.Save(instance._data);
			instance.Tick();
		}
	}

	/// <summary>
	/// Adds kills to the first enemy spawn whose Id matches. It does nothing before data and
	/// settings are loaded, or when no spawn matches.
	/// </summary>
	public static void AddMonsterKills(string id, int kills)
	{
		if(instance._data != null && instance._settings != null)
		{
			foreach(EnemySpawn spawn in instance._settings.Enemies)
			{
				if(spawn.Id == id)
				{
					instance._data.KillCount[spawn.Uid] += kills;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds the state from the projected current time and the saved start and end times. It
	/// does nothing until both settings and data exist.
	/// </summary>
	private void Tick()
	{
		if(_settings == null || _data == null)
		{
			return;
		}
        
        HuntStateType last = _state.Type;
		_state = HuntState.Create(
			_data, 
			_settings, 
			DriftwoodIsland.Data.Hourglass.ProjectedNow,
			_data.HuntStart,
			_data.HuntEnd,
			_settings.HuntCooldown,
			_settings.HuntDuration
		);
        
        
        // Unhide the explore
        if(last == HuntStateType.Waiting && _state.Type == HuntStateType.Active)
        {
            _huntExplore.IsNew = true;
        }

		// An Over state means the hunt expired without completion, so the level drops by two. If
		// the cooldown after the old end has already passed, the next hunt starts immediately. For
		// example, an end at 10:00 with a 1h cooldown and a time of 11:30 qualifies. Otherwise the
		// next hunt waits a full cooldown from now.
		if(_state.Type == HuntStateType.Over)
		{
			Log.log(this, "Hunt is over!");

			LevelDown(2);

			if(_data.HuntEnd.Add(_settings.HuntCooldown) < DriftwoodIsland.Data.Hourglass.ProjectedNow)
			{
				MarkTime(_data, true);
			}
			else
			{
				MarkTime(_data, false);
			}

			// The state is recomputed from the rescheduled times before saving. This path returns
			// early without raising onStateChange.
			_state = HuntState.Create(
				_data, 
				_settings, 
				DriftwoodIsland.Data.Hourglass.ProjectedNow,
				_data.HuntStart,
				_data.HuntEnd,
				_settings.HuntCooldown,
				_settings.HuntDuration
			);

			Save(_data);

			Despawn();
			Process();

			return;
		}

		// While the hourglass is not enforced, work on the hunt explore is cancelled and the
		// explore is blacklisted. Enforcement lifts the blacklist. The view is refreshed only when
		// the flag actually changes.
		if(!DriftwoodIsland.Data.Hourglass.IsEnforced)
		{
			DriftwoodIsland.Logic.Work.Cancel(_huntExplore);

			if(!DriftwoodIsland.Logic.LockExtension.IsBlacklisted(_huntExplore))
			{
				DriftwoodIsland.Logic.LockExtension.Blacklist(_huntExplore, true);
				DriftwoodIsland.Game.ExploreView.Refresh();
			}
		}
		else 
		{
			if(DriftwoodIsland.Logic.LockExtension.IsBlacklisted(_huntExplore))
			{
				DriftwoodIsland.Logic.LockExtension.Blacklist(_huntExplore, false);
				DriftwoodIsland.Game.ExploreView.Refresh();
			}
		}

		onStateChange.Invoke(_state);
	}

	/// <summary>
	/// Inspector edits made in play mode reload the hunt data, but only once the game is loaded.
	/// </summary>
	private void OnValidate()
	{
		if(!Application.isPlaying)
		{
			return;
		}

		if(!DriftwoodIsland.Game.IsLoaded)
		{
			Log.log(this, "Game is not ready");
			return;
		}

		Load();
	}

	/// <summary>
	/// Builds a hunt story from the recipe "story_hunt_template_{tier}", for example
	/// "story_hunt_template_2" for tier 2. It edits the recipe's XML for the enemy icon and stats,
	/// level and tier, reward attributes, reward text and icon. The factory turns it into a Story,
	/// which is bound to the location and people under a fresh "story_&lt;guid&gt;" id. Returns
	/// null if the factory creates nothing.
	/// </summary>
	private DriftwoodIsland.Data.Story CreateStory(int level, int tier, string enemyId, DriftwoodIsland.Data.Location location, List<DriftwoodIsland.Data.Person> people = null)
	{
		Log.log(this, "creating story for enemy {2} : level {0}, tier {1}", level, tier, enemyId);

		Guid storyId = Guid.NewGuid();

		EnemySettings enemySettings = _settings.Create(tier, level);
		
		DriftwoodIsland.Data.Recipe storyRecipe = null;
		
		string key = string.Format("story_hunt_template_{0}", tier);
		if(!DriftwoodIsland.Data.Collection.CookBook.Recipes.TryGetValue(key, out storyRecipe))
		{
			if(storyRecipe == null)
			{
				Log.log(this, "recipe is not available");
			}
			
			if(string.IsNullOrEmpty(storyRecipe.Content))
			{
				Log.log(this, "content is empty");
			}
		}

		// The reward is rolled first because it fills both the huntend attributes and the win
		// description below.
		HuntRewardItem reward = GenerateReward(tier);
		
		XmlDocument xmlDocument = DriftwoodIsland.Data.Collection.Factory.CreateXmlDocument(storyRecipe.Content);

		// modify icon
		XmlNode icon = xmlDocument.SelectSingleNode("//image");
		
		// The icon id is overwritten only when the template's image element already has an id
		// attribute.
		if(icon.Attributes["id"] != null)
		{
			icon.Attributes["id"].Value = enemyId;
		}
		
		XmlNode enemyNode = xmlDocument.SelectSingleNode("//fight/enemy");
		enemyNode.SelectSingleNode("./@id").Value = enemyId;
		enemyNode.SelectSingleNode("./power/@max").Value = enemySettings.FightSkillMax.ToString();
		enemyNode.SelectSingleNode("./power/@current").Value = enemySettings.FightSkillCurrent.ToString();
		enemyNode.SelectSingleNode("./toughness/@max").Value = enemySettings.EnergyMax.ToString();
		enemyNode.SelectSingleNode("./toughness/@current").Value = enemySettings.EnergyCurrent.ToString();
		// Chance is a percentage written as a fraction, so 35 becomes 0.35.
		enemyNode.SelectSingleNode("./settings/@roll").Value = (enemySettings.Chance/100f).ToString();
		
		XmlAttribute levelAttrib = xmlDocument.CreateAttribute("level");
		levelAttrib.Value = level.ToString();
		enemyNode.Attributes.Append(levelAttrib);
        
		XmlAttribute tierAttrb = xmlDocument.CreateAttribute("tier");
		tierAttrb.Value = tier.ToString();
		enemyNode.Attributes.Append(tierAttrb);
        
        // apply reward
        XmlNode reward_node = xmlDocument.SelectSingleNode("//huntend");
        
        XmlAttribute typeAttrib = xmlDocument.CreateAttribute("type");
		typeAttrib.Value = reward.Type.ToString();
		reward_node.Attributes.Append(typeAttrib);

        XmlAttribute chanceAttrib = xmlDocument.CreateAttribute("chance");
		chanceAttrib.Value = reward.Chance.ToString();
		reward_node.Attributes.Append(chanceAttrib);        

        XmlAttribute amountAttrib = xmlDocument.CreateAttribute("amount");
		amountAttrib.Value = reward.Amount.ToString();
		reward_node.Attributes.Append(amountAttrib);   

        XmlAttribute idAttrib = xmlDocument.CreateAttribute("id");
		idAttrib.Value = reward.Id.ToString();
		reward_node.Attributes.Append(idAttrib);

        // The i18n id is read from the description, and all of its attributes are then removed.
        // The localized text, with the reward phrase filled into its format placeholder, becomes
        // the element's inner text. Pearl, potion and part phrases read "<amount>x <title>"; the
        // other types use a different DisplayUtil flag and no "x".
        int rewardDescriptionId = 0;
		XmlNode reward_description_node = xmlDocument.SelectSingleNode("//win/story/textBlock/description");
		if(reward_description_node != null && reward_description_node.Attributes["i18n"] != null)
		{
			int.TryParse(reward_description_node.Attributes["i18n"].Value, out rewardDescriptionId);
			reward_description_node.Attributes.RemoveAll();

			string rdText = Localization.Get(rewardDescriptionId);
			string t = string.Empty;
			string d = string.Empty;
			DriftwoodIsland.Data.Item itemObject = null;

			switch(reward.Type)
			{
				case HuntRewardType.Pearl:
				Log.log(this, "creating pearl text");
				t = Localization.Get(676);
				d = $"{DriftwoodIsland.DisplayUtil.ToString(reward.Amount, 0f, true, false, false)}x {t}";
				break;
				case HuntRewardType.Potion: 
				Log.log(this, "creating potion text");
				t = Localization.Get(154);
				d = $"{DriftwoodIsland.DisplayUtil.ToString(reward.Amount, 0f, true, false, false)}x {t}";
				break;
				case HuntRewardType.Part: 
				Log.log(this, "creating the part text");
				itemObject = DriftwoodIsland.Data.Collection.GetObject<DriftwoodIsland.Data.Item>(reward.Id);
                t = Localization.Get(itemObject.DescriptionInfo.TitleId);
				d = $"{DriftwoodIsland.DisplayUtil.ToString(reward.Amount, 0f, true, false, false)}x {t}";
				break;
				default: 
				Log.log(this, "creating the rest text");
				itemObject = DriftwoodIsland.Data.Collection.GetObject<DriftwoodIsland.Data.Item>(reward.Id);
                t = Localization.Get(itemObject.DescriptionInfo.TitleId);
				d = $"{DriftwoodIsland.DisplayUtil.ToString(reward.Amount, 0f, true, false, true)} {t}";
				break;
			}

			reward_description_node.InnerText = string.Format(rdText, d);
		}
		else
		{
			Log.log(this, "Can't seem to find reward description");
		}

		XmlNode reward_icon_node = xmlDocument.SelectSingleNode("//win/story/textBlock/image");
		if(reward_icon_node.Attributes["id"] != null)
		{
			reward_icon_node.Attributes["id"].Value = DriftwoodIsland.Data.Collection.GetIcon<string>(reward.Id).name;
		}

		// The new recipe keeps the template's group and carries the edited XML, so the template
		// itself is never changed.
		DriftwoodIsland.Data.Recipe story_recipe = new DriftwoodIsland.Data.Recipe();
		story_recipe.Group = storyRecipe.Group;
		story_recipe.Content = DriftwoodIsland.Data.Collection.Factory.CreateXmlString(xmlDocument);
		
		DriftwoodIsland.Data.Base gameObject = DriftwoodIsland.Data.Collection.Factory.Create(story_recipe);
		
		if(gameObject == null)
		{
			return null;
		}
		
		DriftwoodIsland.Data.Story newStory = gameObject as DriftwoodIsland.Data.Story;
        newStory.Generated = "Hunt";
		newStory.Location = location;
		newStory.Progress = 0;
		newStory.People = people;
		newStory.Id = string.Format("story_{0}",storyId);
		
		DriftwoodIsland.Logic.LocationExtension.AddStory(location,newStory);
		
		return newStory;
	}
    
    /// <summary>
    /// Tier is 1-based, so tier 1 reads Reward[0]. The list is copied so that removing Essence
    /// entries, when essence is not in use, leaves the settings untouched.
    /// </summary>
    private HuntRewardItem GenerateReward(int tier)
    {
        HuntReward enemyReward = _settings.Reward[tier-1];

		List<HuntRewardItem> rewards = new List<HuntRewardItem>(enemyReward.Rewards);

		for(int i = rewards.Count-1; i >= 0; i--)
		{
			HuntRewardItem reward_item = rewards[i];

			switch(reward_item.Type)
			{
				case HuntRewardType.Essence: 
				if(!DriftwoodIsland.Data.Collection.GameData.World.UseEssence)
				{
					rewards.RemoveAt(i);
				}
				break;
			}
		}

		// Weighted roll over cumulative fractions. Chances 50, 30 and 20 give ranges [0, 0.5],
		// [0.5, 0.8] and [0.8, 1], so a roll of 0.65 picks the second item. A roll exactly on a
		// boundary goes to the earlier item.
		int totalChances = 0;
		rewards.ForEach(item => totalChances += item.Chance);
        
        float normalizedFrom = 0;
        float normalizedTo = 0;
        float randomRoll = UnityEngine.Random.value;

		// Fallback used when no item matches, for example when the filtered list is empty.
		HuntRewardItem selectedReward = new HuntRewardItem()
		{
			Type = HuntRewardType.Resource,
			Chance = 100,
			Amount = 10
		};

        foreach (HuntRewardItem reward_item in rewards)
        {
            normalizedFrom = normalizedTo;
            normalizedTo = normalizedFrom + (float)reward_item.Chance / totalChances;

            if (normalizedFrom <= randomRoll && randomRoll <= normalizedTo)
            {
                selectedReward = reward_item;
                break;
            }
        }
        
        switch(selectedReward.Type)
        {
            case HuntRewardType.Resource : 
				DriftwoodIsland.Data.Resource randomResource = DriftwoodIsland.Logic.BuffHelper.GetRandomResource();
				selectedReward.Id = randomResource.Id;
				// A Resource amount is a percentage of a random resource's maximum, scaled by its
				// shop weight and truncated. For example, Max 200, Amount 10 and weight 1.5 give
				// 200 × 10 / 100 × 1.5 = 30.
				selectedReward.Amount = (int) (randomResource.Amount.Max * selectedReward.Amount / 100f * DriftwoodIsland.Logic.ShopManager.instance.GetResourceWeight(randomResource));
            break;
            case HuntRewardType.Essence: 
				selectedReward.Id = "resource_essence";
            break;
            case HuntRewardType.Gem : 
				selectedReward.Id = "resource_gem";
            break;
            case HuntRewardType.Part : 
				selectedReward.Id = rewardParts[UnityEngine.Random.Range(0,rewardParts.Count)];
            break;
            case HuntRewardType.Pearl : 
				selectedReward.Id = "consumables_buffbeadorange";
            break;
            case HuntRewardType.Potion: 
				selectedReward.Id = "consumables_potion_red";
            break;
        }
        
        return selectedReward;
    }
    
    /// <summary>
    /// Listener for the story reader's hunt reward event. Resource, Essence, Gem and Part rewards
    /// look up the item by Id and add Amount through ItemExtension.Change as a gain tagged "Hunt".
    /// Pearl and Potion rewards go to BuffHelper, and any other type grants nothing.
    /// </summary>
    private void GainReward(HuntRewardItem item)
    {
		Log.log(this, "REWARD RECEIVED");
        
        DriftwoodIsland.Data.ItemModifier mod = null;
        DriftwoodIsland.Data.Item itemObject = null;
        
        switch(item.Type)
        {
            case HuntRewardType.Resource : 
                mod = new DriftwoodIsland.Data.ItemModifier();
                itemObject = DriftwoodIsland.Data.Collection.GetObject<DriftwoodIsland.Data.Resource>(item.Id);
                mod.Item = itemObject;
                mod.Current = (float) item.Amount;
                DriftwoodIsland.Logic.ItemExtension.Change(mod.Item, DriftwoodIsland.Logic.BaseExtension.Add(mod), DriftwoodIsland.Logic.ResourceChangeType.Gain, "Hunt", "Hunt Reward");
            break;
            case HuntRewardType.Essence: 
                itemObject = DriftwoodIsland.Data.Collection.GetObject<DriftwoodIsland.Data.Resource>(item.Id);
                mod = new DriftwoodIsland.Data.ItemModifier();
                mod.Item = itemObject;
                mod.Current = (float) item.Amount;
                DriftwoodIsland.Logic.ItemExtension.Change(mod.Item, DriftwoodIsland.Logic.BaseExtension.Add(mod), DriftwoodIsland.Logic.ResourceChangeType.Gain, "Hunt", "Hunt Reward");
            break;
            case HuntRewardType.Gem : 
                itemObject = DriftwoodIsland.Data.Collection.GetObject<DriftwoodIsland.Data.Resource>(item.Id);
                mod = new DriftwoodIsland.Data.ItemModifier();
                mod.Item = itemObject;
                mod.Current = (float) item.Amount;
                DriftwoodIsland.Logic.ItemExtension.Change(mod.Item, DriftwoodIsland.Logic.BaseExtension.Add(mod), DriftwoodIsland.Logic.ResourceChangeType.Gain, "Hunt", "Hunt Reward");
            break;
            case HuntRewardType.Part : 
                itemObject = DriftwoodIsland.Data.Collection.GetObject<DriftwoodIsland.Data.Part>(item.Id);
                mod = new DriftwoodIsland.Data.ItemModifier();
                mod.Item = itemObject;
                mod.Current = (float) item.Amount;
                DriftwoodIsland.Logic.ItemExtension.Change(mod.Item, DriftwoodIsland.Logic.BaseExtension.Add(mod), DriftwoodIsland.Logic.ResourceChangeType.Gain, "Hunt", "Hunt Reward");
            break;
            case HuntRewardType.Pearl : 
				DriftwoodIsland.Logic.BuffHelper.GeneratePearls(item.Amount);
            break;
            case HuntRewardType.Potion: 
				DriftwoodIsland.Logic.BuffHelper.GeneratePotions(item.Amount);
            break;
        }
    }

	/// <summary>
	/// Creates the hunt explore under a fresh "hunt_&lt;guid&gt;" id. It gets a discover amount of
	/// 15, a one-second discover duration and the enemy person's description. The explore is
	/// unlocked and marked new, then placed in a free slot near a random unlocked, non-generated
	/// explore. Its first story is created, the data is saved, and the explore is added to the
	/// collection.
	/// </summary>
	private void Spawn()
	{
		Log.log(this, "Spawning");

		Guid guid = Guid.NewGuid();

		_huntExplore = new DriftwoodIsland.Data.HuntExplore();
		_huntExplore.Id = string.Format("hunt_{0}",guid);
        _huntExplore.Group = "explore"; 
        _huntExplore.Generated = "hunt";
        
        // setting discover
		_huntExplore.Discover = new DriftwoodIsland.Data.Discover();
        _huntExplore.Discover.Amount = new DriftwoodIsland.Data.Amount();
		_huntExplore.Discover.Amount.Max = 15f;
        _huntExplore.Discover.Lock = new DriftwoodIsland.Data.Lock();
            
        _huntExplore.Search = null;

        // setting duration
        _huntExplore.Discover.Duration = new DriftwoodIsland.Data.Duration();
        _huntExplore.Discover.Duration.Seconds = 1;
        
        // replace location values
        _huntExplore.Duration = _huntExplore.Discover.Duration;
        _huntExplore.Amount = _huntExplore.Discover.Amount;
        _huntExplore.Lock = _huntExplore.Discover.Lock;
        
        // duplicate enemy's data
        _huntExplore.DescriptionInfo = new DriftwoodIsland.Data.DescriptionInfo();
		DriftwoodIsland.Data.Person person = DriftwoodIsland.Data.Collection.GetObject<DriftwoodIsland.Data.Person>(_data.Enemy.Id);
		_huntExplore.DescriptionInfo = person.DescriptionInfo;
        
        // we need to manually unlock the location
        DriftwoodIsland.Logic.LocationExtension.Unlock(_huntExplore);
        
        _huntExplore.Duration = new DriftwoodIsland.Data.Duration();

		// mark new
		_huntExplore.IsNew = true;

		#region SLOT HANDLING
		List<DriftwoodIsland.Data.Explore> exploreLocations = DriftwoodIsland.Data.Collection.GetGroup<DriftwoodIsland.Data.Explore>("explore");

		// populate acceptable explore locations
		exploreLocations = exploreLocations.FindAll(delegate(DriftwoodIsland.Data.Explore m)
		{
			return m.Generated == null && !DriftwoodIsland.Logic.LockExtension.IsLocked(m);
		});

		List<DriftwoodIsland.Data.Slot> emptyAdjacents = new List<DriftwoodIsland.Data.Slot>();

		// Tries random unlocked, non-generated explore locations, each once, until one has a free
		// slot within 150 units of it.
		while(emptyAdjacents.Count < 1 && exploreLocations.Count > 0)
		{
			// select a parent to get a random explore object
			int parentIndex = UnityEngine.Random.Range(0, exploreLocations.Count);
			DriftwoodIsland.Data.Explore parent = exploreLocations[parentIndex];
			exploreLocations.RemoveAt(parentIndex);

			// get the slot of the parent
			DriftwoodIsland.Data.Slot parentSlot = SlotExtension.GetSlotByOwnerId(parent);

			// get the free slots around the parent
			emptyAdjacents = SlotExtension.GetFreeSlotsAroundTarget(DriftwoodIsland.Data.Collection.CookBook.Map, parentSlot, 150f);
		}

		// With no free slot anywhere, this returns before the story, the save and the collection
		// add, and no events are raised.
		if(emptyAdjacents.Count < 1)
		{
			Log.log(this, "no free slot for the hunt");
			return;
		}

		// randomize an adjacent slot
		int slotIndex = UnityEngine.Random.Range(0, emptyAdjacents.Count);
		DriftwoodIsland.Data.Slot slot = emptyAdjacents[slotIndex];

		// apply to the new object
		SlotExtension.SetOwner(slot, _huntExplore);
		_huntExplore.SlotId = slot.SlotId;
		#endregion

		// hunt story
		DriftwoodIsland.Data.Story story = CreateStory(_data.Level, _data.Tier, _data.Enemy.Id, _huntExplore);
		Save(_data);

		DriftwoodIsland.Data.Collection.AddObject(_huntExplore);

		DriftwoodIsland.Game.ExploreView.Refresh();

		onDataChange.Invoke(_data);
        onStateChange.Invoke(_state);
	}

	/// <summary>
	/// Locks the explore and removes it from the collection, then clears the reference so Process
	/// spawns a new one. Does nothing when no explore exists.
	/// </summary>
	private void Despawn()
	{
		if(_huntExplore != null)
		{
			DriftwoodIsland.Logic.LocationExtension.Lock(_huntExplore);
			DriftwoodIsland.Data.Collection.RemoveObject(_huntExplore);

			DriftwoodIsland.Game.ExploreView.Refresh();

			_huntExplore = null;
		}
	}

	/// <summary>
	/// JsonUtility does not serialize DateTime, so the three times are stored as strings before the
	/// data is serialized. The JSON is inserted or overwritten under the save key. Failures go to
	/// Crashlytics and are not rethrown, so onDataSave is skipped for them.
	/// </summary>
	private void Save(HuntData data)
	{
		if(data == null)
		{
			return;
		}

		try 
		{
			data._huntStart = DriftwoodIsland.Data.Hourglass.DateTimeToString(data.HuntStart);
			data._huntEnd = DriftwoodIsland.Data.Hourglass.DateTimeToString(data.HuntEnd);
            data._huntCurrent = DriftwoodIsland.Data.Hourglass.DateTimeToString(data.HuntCurrent);

			string json = JsonUtility.ToJson(data);
			
			if(DriftwoodIsland.Data.Collection.GameData.Settings.Strings.ContainsKey(HUNT_SAVE_KEY))
			{
				DriftwoodIsland.Data.Collection.GameData.Settings.Strings[HUNT_SAVE_KEY] = json;
			}
			else
			{
				DriftwoodIsland.Data.Collection.GameData.Settings.Strings.Add(HUNT_SAVE_KEY, json);
			}

			onDataSave.Invoke(data);

		}
		catch(Exception e) 
		{ 
			Crashlytics.RecordCustomException(
				"Error when saving hunt",
				e.Message,
				e.StackTrace
			);
		}
	}

	/// <summary>
	/// Restores the saved data and converts its time strings back to DateTime. When nothing is
	/// saved, or parsing fails, fresh data is built. It gets a level from the colony's fight skill,
	/// MIN_TIER, a zeroed kill count per enemy and a random enemy, with the hunt starting now.
	/// Either way onDataLoad delivers the model to OnDataLoad.
	/// </summary>
	private void Load()
	{
		string data = null;
		HuntData model = null;
		
		if(DriftwoodIsland.Data.Collection.GameData.Settings.Strings.TryGetValue(HUNT_SAVE_KEY, out data))
		{
			try 
			{
				model = JsonUtility.FromJson<HuntData>(data);
				
				model.HuntStart = DriftwoodIsland.Data.Hourglass.DateTimeFromString(model._huntStart);
				model.HuntEnd = DriftwoodIsland.Data.Hourglass.DateTimeFromString(model._huntEnd);
                model.HuntCurrent = DriftwoodIsland.Data.Hourglass.DateTimeFromString(model._huntCurrent);

			}
			catch(Exception e) 
			{
				Crashlytics.RecordCustomException(
					"Error when loading hunt",
					e.Message,
					e.StackTrace
				);
				Log.log(this, e.Message); 
				model = null; 
			}
		}
		else
		{
			Log.log(this, "saved data does not exist!");
		}

		if(model == null)
		{
			model = new HuntData();
			model.Level = 1; 
			model.Level = CalculateLevelFromVanilla();

			Log.log(this, "data: {0}",model.Level);
			
			model.Tier = HuntData.MIN_TIER;

			while(model.KillCount.Count < _settings.Enemies.Count)
			{
				model.KillCount.Add(0);
			}

			model.Enemy = _settings.RandomEnemy(model.Level);
			MarkTime(model, true);
		}

		onDataLoad.Invoke(model);
	}

	/// <summary>
	/// Total fight skill is the average multiplied by the number of vanilla people. Below 200 the
	/// level is 1; otherwise it is 3% of the total, rounded and clamped to 1..60. For example, 50 ×
	/// 6 = 300 gives 9, and 2500 gives 75, clamped to 60.
	/// </summary>
	private int CalculateLevelFromVanilla()
	{
		float miningNow = DriftwoodIsland.Data.Collection.PeopleHelper.SkillAvgCurrent(DriftwoodIsland.Data.SkillType.FIGHT) * DriftwoodIsland.Data.Collection.PeopleHelper.VanillaPeople().Count;
		
		if(miningNow < 200f)
		{
			return 1;
		}

		int lvl = Mathf.RoundToInt(0.03f * miningNow);
		lvl = Mathf.Clamp(lvl, 1, 60);

		return lvl;
	}
	
	/// <summary>
	/// With skipWait, the hunt runs from now for HuntDuration; otherwise both times move back by
	/// HuntCooldown. For example, at 12:00 with a 2h cooldown and 1h duration, the hunt runs from
	/// 14:00 to 15:00.
	/// </summary>
	private void MarkTime(HuntData data, bool skipWait = false)
	{
		if(skipWait)
		{
			data.HuntStart = DriftwoodIsland.Data.Hourglass.ProjectedNow;
			data.HuntEnd = DriftwoodIsland.Data.Hourglass.ProjectedNow.Add(_settings.HuntDuration);
		}
		else
		{
			data.HuntStart = DriftwoodIsland.Data.Hourglass.ProjectedNow.Add(_settings.HuntCooldown);
			data.HuntEnd = DriftwoodIsland.Data.Hourglass.ProjectedNow.Add(_settings.HuntDuration).Add(_settings.HuntCooldown);
		}
	}

	/// <summary>
	/// Installs the loaded model as the live data, then reconciles the map through Process.
	/// </summary>
	private void OnDataLoad(HuntData data)
	{
		_data = data;
		
		Process();
	}

	private void OnDataSave(HuntData data)
	{
	}

	/// <summary>
	/// Adopts the first HuntExplore already in the explore group, or spawns one when none exists.
	/// It then refreshes the explore view and raises onDataChange.
	/// </summary>
	private void Process()
	{
		Log.log(this, "Process");
        List<DriftwoodIsland.Data.HuntExplore> found = DriftwoodIsland.Data.Collection.GetGroup<DriftwoodIsland.Data.HuntExplore>("explore");
        
        if(found != null && found.Count > 0)
        {
            _huntExplore = found[0];
        }
        else 
        {
            Spawn();
        }
        
        DriftwoodIsland.Game.ExploreView.Refresh();
		onDataChange.Invoke(_data);
    }
}

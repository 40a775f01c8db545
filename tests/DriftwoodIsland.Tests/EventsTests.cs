using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

// Live events, achievements, daily and ad rewards, from the start through the player's commands.
public class EventsTests : IDisposable
{
	const string Game = "DriftwoodIsland";
	readonly string data = Path.Combine(Path.GetTempPath(), "driftwood-events-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		if (Directory.Exists(data))
			Directory.Delete(data, true);
	}

	/// <summary>A static method of the game's type, chosen by name and argument count (the game has generic twins).</summary>
	static object Call(GameProcess p, string type, string method, params object[] args)
	{
		Type t = ((object)p.Get(Game, "DriftwoodIsland.Game", "Instance")).GetType().Assembly.GetType(type, true);
		MethodInfo m = t.GetMethods().First(x => x.Name == method && !x.IsGenericMethod && x.GetParameters().Length == args.Length
			&& x.GetParameters().Select((a, i) => a.ParameterType.IsInstanceOfType(args[i])).All(ok => ok));
		return m.Invoke(null, args);
	}

	static dynamic Obj(GameProcess p, string id)
	{
		return Call(p, "DriftwoodIsland.Data.Collection", "GetObject", id);
	}

	static dynamic GameData(GameProcess p)
	{
		return p.Get(Game, "DriftwoodIsland.Data.Collection", "GameData");
	}

	static float Gems(GameProcess p)
	{
		return Obj(p, "resource_gem").Amount.Current;
	}

	/// <summary>All resources together (the daily reward picks one of them).</summary>
	static float Resources(GameProcess p)
	{
		float sum = 0;
		foreach (dynamic r in (IEnumerable)Call(p, "DriftwoodIsland.Data.Collection", "GetGroup", "resource"))
			sum += r.Amount.Current;
		return sum;
	}

	static dynamic Winter(GameProcess p)
	{
		return ((dynamic)p.Get(Game, "DriftwoodIsland.LiveEventManager", "instance")).triggers["winter"];
	}

	static List<string> Stories(GameProcess p)
	{
		List<string> ids = new List<string>();
		foreach (dynamic s in (IEnumerable)p.Get(Game, "DriftwoodIsland.Data.Collection", "GetStories"))
			ids.Add(s.Id + "@" + s.Location.Id);
		return ids;
	}

	/// <summary>The winter event's condition (the jungle fully discovered) met, then the settings read again.</summary>
	static void MeetWinterCondition(GameProcess p)
	{
		dynamic jungle = Obj(p, "explore_jungle");
		jungle.Discover.Amount.RawCurrent = jungle.Discover.Amount.Max;
		((dynamic)p.Get(Game, "DriftwoodIsland.LiveEventManager", "instance")).ForceLiveEventUpdate();
		p.Run("wait 1");
	}

	/// <summary>Ends a new game's tutorial with its skip button (it keeps the daily reward, the ad's reward and settings shut).</summary>
	static GameProcess SkipTutorial(GameProcess p)
	{
		p.Run("click Game/tutorialView/skipButton", "wait 1");
		return p;
	}

	static void Settings(GameProcess p, string key, string value)
	{
		Call(p, "GlobalSettings", "ParsePlayfab", new Dictionary<string, string> { { key, value } });
		p.Run("wait 1");
	}

	/// <summary>The live events' dates that put the event on: from yesterday on.</summary>
	static string Running(string name)
	{
		string now = DateTime.UtcNow.AddDays(-1).ToString("dd/MM/yyyy HH:mm:ss");
		return "{\"events\":[{\"name\":\"" + name + "\",\"start\":\"" + now + "\",\"end\":\"01/01/2100 00:00:00\"}]}";
	}

	/// <summary>The operator's title data on the server (the stand-in's file in the data folder), fetched on a resume.</summary>
	void ServerSettings(GameProcess p, string json)
	{
		File.WriteAllText(Path.Combine(data, "playfab", "title_data.json"), json);
		p.Run("pause", "resume", "wait 1");
	}

	static void AddOffset(GameProcess p, TimeSpan offset)
	{
		Call(p, "DriftwoodIsland.Data.Hourglass", "AddOffset", offset);
	}

	[Fact]
	public void WinterEventOpensWithItsConditionAndRewardsOnce()
	{
		using (GameProcess p = SkipTutorial(GameProcess.Boot(data)))
		{
			// The shipped settings make winter run now, but the jungle is not discovered yet.
			Assert.Equal("NONE", Winter(p).LiveEvent.State.ToString());
			Assert.True(Obj(p, "explore_winter").Lock.Blacklisted);
			Assert.False(p.Find("Game/exploreView/winterTimer/info").activeSelf);

			// The dev tools discover the jungle: 12 rushed runs of 5 each.
			p.Run("call Sandbox Sandbox.DevTools", "call Sandbox Sandbox.Unlock explore_jungle", "call ResourceTester ResourceTester.Fill resource_food",
				"set StoryTester/locationInputField explore_jungle");
			for (int i = 0; i < 12; i++)
				p.Run("click StoryTester/startButton", "wait 5");
			Assert.Equal("ACTIVE", Winter(p).LiveEvent.State.ToString());
			Assert.False(Obj(p, "explore_winter").Lock.Blacklisted);
			Assert.True(p.Find("Game/exploreView/winterTimer/info").activeSelf);

			// The intro story's choice in the logbook gains the event reward: its story, whose choice pays 10 gems.
			const string log = "LogbookView/scrollRect/m_Content/";
			p.Run("wait 3", "click " + log + "LogbookViewItemChoice001/buttonHolder/LogbookChoiceButton001", "wait 3");
			Assert.Equal(1, GameData(p).Settings.Ints["reward_1"]);
			Assert.Contains("reward_1@explore_jungle", Stories(p));
			float before = Gems(p);
			p.Run("click " + log + "LogbookViewItemChoice002/buttonHolder/LogbookChoiceButton001", "wait 3");
			Assert.Equal(before + 10, Gems(p));

			// A second winter gain of the same reward gives nothing more.
			Call(p, "DriftwoodIsland.Logic.Gain", "Parse", "<gain><liveEvent id=\"winter\" reward=\"reward_1\"/></gain>");
			Assert.DoesNotContain("reward_1@explore_jungle", Stories(p));
		}
	}

	[Fact]
	public void WinterEndsWithTheFailStoryAndNoMoreRewards()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			MeetWinterCondition(p);
			AddOffset(p, TimeSpan.FromDays(365 * 80));
			((dynamic)p.Get(Game, "DriftwoodIsland.LiveEventManager", "instance")).ForceLiveEventUpdate();
			p.Run("wait 1");
			Assert.Equal("ENDED", Winter(p).LiveEvent.State.ToString());
			Assert.Contains("story_event_fail@explore_jungle", Stories(p));
			Assert.False(p.Find("Game/exploreView/winterTimer").activeSelf);

			Call(p, "DriftwoodIsland.Logic.Gain", "Parse", "<gain><liveEvent id=\"winter\" reward=\"reward_1\"/></gain>");
			Assert.False(GameData(p).Settings.Ints.ContainsKey("reward_1"));
		}
	}

	/// <summary>The meadow (Halloween's condition, which opens the event's location) found from 15 of its 20 by a rushed run.</summary>
	static void FindTheMeadow(GameProcess p)
	{
		Obj(p, "explore_meadow").Discover.Amount.RawCurrent = 15f;
		p.Run("call Sandbox Sandbox.Unlock explore_meadow", "call ResourceTester ResourceTester.Fill resource_food",
			"call Sandbox Sandbox.DevTools", "set StoryTester/locationInputField explore_meadow", "click StoryTester/startButton", "wait 5");
	}

	/// <summary>Whether the explore map shows a spot for the location.</summary>
	static bool Shown(GameProcess p, string id)
	{
		Type type = ((object)p.Get(Game, "DriftwoodIsland.Game", "Instance")).GetType().Assembly.GetType("DriftwoodIsland.ExploreView", true);
		dynamic spots = p.Find("Game/exploreView/containerTransform").transform;
		for (int i = 0; i < spots.childCount; i++)
		{
			dynamic spot = spots.GetChild(i).gameObject, view = spot.GetComponent(type);
			if (spot.activeSelf && view != null && view.Model != null && view.Model.Id == id)
				return true;
		}
		return false;
	}

	[Fact]
	public void AnEventsBlacklistedLocationIsOffTheMapUntilTheEventReleasesIt()
	{
		using (GameProcess p = SkipTutorial(GameProcess.Boot(data)))
		{
			// With the bundled dates Halloween has not started: the meadow opens its location, which the event keeps blacklisted.
			FindTheMeadow(p);
			Assert.False(Obj(p, "explore_halloween").Lock.State);
			Assert.True(Obj(p, "explore_halloween").Lock.Blacklisted);
			Assert.False(Shown(p, "explore_halloween"));

			// The server's dates put the event on, which releases it: its spot shows.
			ServerSettings(p, "{\"liveEvents\": " + Running("halloween") + "}");
			Assert.True(Shown(p, "explore_halloween"));
		}
	}

	[Fact]
	public void HalloweenOpensItsLocationWhileActiveAndIsDoneWithItsPerson()
	{
		using (GameProcess p = SkipTutorial(GameProcess.Boot(data)))
		{
			// The server's dates put the event on.
			ServerSettings(p, "{\"liveEvents\": " + Running("halloween") + "}");
			FindTheMeadow(p);
			p.Run("pause", "resume", "wait 1");
			dynamic halloween = ((dynamic)p.Get(Game, "DriftwoodIsland.LiveEventManager", "instance")).triggers["halloween"];
			Assert.Equal("ACTIVE", halloween.LiveEvent.State.ToString());
			Assert.False(Obj(p, "explore_halloween").Lock.State || Obj(p, "explore_halloween").Lock.Blacklisted);

			// Discovering it (two rushed runs) brings the event's person.
			Assert.False(halloween.IsComplete());
			p.Run("set StoryTester/locationInputField explore_halloween", "click StoryTester/startButton", "wait 5", "click StoryTester/startButton", "wait 5");
			Assert.True(halloween.IsComplete());
		}
	}

	[Fact]
	public void ValentinesStartsWithTheCavernAndIsDoneWithTheSpring()
	{
		using (GameProcess p = SkipTutorial(GameProcess.Boot(data)))
		{
			// The server's dates put the event on; the palms (its display) are discovered, the cavern (its condition) from 45 of its 50.
			ServerSettings(p, "{\"liveEvents\": " + Running("valentines") + "}");
			Obj(p, "explore_palms").Discover.Amount.RawCurrent = 40f;
			Obj(p, "explore_cavern").Discover.Amount.RawCurrent = 45f;
			p.Run("call Sandbox Sandbox.Unlock explore_cavern", "call ResourceTester ResourceTester.Fill resource_food",
				"call Sandbox Sandbox.DevTools", "set StoryTester/locationInputField explore_cavern", "click StoryTester/startButton", "wait 5", "pause", "resume", "wait 3");
			dynamic valentines = ((dynamic)p.Get(Game, "DriftwoodIsland.LiveEventManager", "instance")).triggers["valentines"];
			Assert.Equal("ACTIVE", valentines.LiveEvent.State.ToString());
			Assert.False(valentines.IsComplete());
			Assert.True(p.Find("Game/exploreView/valentinesTimer").activeSelf);

			// The intro story's choice opens the event's location; discovering it (two rushed runs) unlocks the spring.
			Assert.Contains("story_valentines_intro@explore_cavern", Stories(p));
			const string choice = "LogbookView/scrollRect/m_Content/LogbookViewItemChoice001/buttonHolder";
			p.Run("click " + choice + "/" + p.Find(choice).transform.GetChild(0).gameObject.name, "wait 3");
			Assert.False(Obj(p, "explore_valentines").Lock.State || Obj(p, "explore_valentines").Lock.Blacklisted);
			p.Run("set StoryTester/locationInputField explore_valentines", "click StoryTester/startButton", "wait 5", "click StoryTester/startButton", "wait 5", "pause", "resume", "wait 1");
			Assert.True(valentines.IsComplete());
			Assert.False(p.Find("Game/exploreView/valentinesTimer").activeSelf);
		}
	}

	[Fact]
	public void EventInfoShowsTheRewardPagesOnlyWhileActive()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			p.Run("click Game/exploreView/winterTimer/info", "wait 1");
			Assert.False(p.Find("WinterRewardView").activeSelf);

			MeetWinterCondition(p);
			string tree = p.Run("click Game/exploreView/winterTimer/info", "wait 1", "click WinterRewardView/nextButton",
				"click WinterRewardView/nextButton", "wait 1", "tree WinterRewardView");
			Assert.Contains("WinterRewardViewItem", tree);
			Assert.Contains("okButton", tree);
			p.Run("click WinterRewardView/okButton", "wait 1");
			Assert.False(p.Find("WinterRewardView").activeSelf);

			// Christmas: the settings put it on now, and the swamp (its condition) and the jungle (its display) are discovered.
			foreach (string id in new[] { "explore_swamp", "explore_jungle" })
				Obj(p, id).Discover.Amount.RawCurrent = Obj(p, id).Discover.Amount.Max;
			Settings(p, "liveEvents", Running("christmas"));
			Assert.True(p.Find("Game/exploreView/christmasTimer").activeInHierarchy);
			p.Run("click Game/exploreView/christmasTimer/info", "wait 1");
			Assert.True(p.Find("ChristmasRewardView").activeSelf);
			p.Run("click ChristmasRewardView/okButton", "wait 1");
			Assert.False(p.Find("ChristmasRewardView").activeSelf);
		}
	}

	[Fact]
	public void CupidClickGrantsGemsInTheSettingsRange()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			p.Run("wait 11");
			dynamic view = p.Find("CupidView");
			Assert.True(view.transform.childCount > 0);
			float before = Gems(p);
			p.Run("click CupidView/" + view.transform.GetChild(0).gameObject.name + "/canvasGroup", "wait 3");
			// CUPID_REWARD_MIN 1, CUPID_REWARD_MAX 4 (the maximum excluded).
			Assert.InRange(Gems(p) - before, 1f, 3f);
		}
	}

	[Fact]
	public void AchievementIsEarnedClaimedAndKept()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			Type trigger = ((object)p.Get(Game, "DriftwoodIsland.Game", "Instance")).GetType().Assembly.GetType("EventTrigger");
			// Collecting resources counts: 499 food is not yet the 500 of the first tier; wood does not count for food.
			Call(p, "AchievementManager", "TriggerEvent", Enum.Parse(trigger, "COLLECT"), "resource_food", 499f, true);
			Call(p, "AchievementManager", "TriggerEvent", Enum.Parse(trigger, "COLLECT"), "resource_wood", 10f, true);
			dynamic eater = ((dynamic)p.Get(Game, "AchievementManager", "instance")).GetAchievement("achievement_hefty_eater_1");
			Assert.False(eater.IsCompleted);
			Call(p, "AchievementManager", "TriggerEvent", Enum.Parse(trigger, "COLLECT"), "resource_food", 1f, true);
			Assert.True(eater.IsCompleted);
			// The settings button's badge counts the achievements to claim.
			Assert.Contains("countText [TextMeshProUGUI] \"1\"", p.Run("wait 2", "tree SettingsButton/counter"));

			p.Run("click Game/tutorialView/skipButton", "wait 1", "click SettingsButton/button", "wait 1", "click SettingsButton/settingsView/achievementsButton", "wait 1");
			dynamic item = p.Find("AchievementsView/scrollRect/m_Content").transform.GetChild(0).gameObject;
			Assert.True(p.Find("AchievementsView/scrollRect/m_Content/" + item.name + "/holderClaim").activeSelf);
			float before = Gems(p);
			p.Run("click AchievementsView/scrollRect/m_Content/" + item.name + "/holderClaim", "wait 1");
			Assert.Equal(before + 5, Gems(p));
			Assert.True(eater.IsClaimed);
			Assert.False(p.Find("SettingsButton/counter").activeSelf);
			// The next tier of the goal shows once the first is claimed.
			Assert.True(((dynamic)p.Get(Game, "AchievementManager", "instance")).GetAchievement("achievement_hefty_eater_2").IsVisible);
		}
		using (GameProcess p = GameProcess.Boot(data))
		{
			dynamic info = ((IEnumerable)GameData(p).Achievements).Cast<dynamic>().First(a => a.Id == "achievement_hefty_eater_1");
			Assert.True(info.RewardClaimed);
			Assert.True(((dynamic)p.Get(Game, "AchievementManager", "instance")).GetAchievement("achievement_hefty_eater_1").IsClaimed);
		}
	}

	[Fact]
	public void AchievementsArePushedToGooglePlay()
	{
		using (GameProcess p = SkipTutorial(GameProcess.Boot(data)))
		{
			Type trigger = ((object)p.Get(Game, "DriftwoodIsland.Game", "Instance")).GetType().Assembly.GetType("EventTrigger");
			Call(p, "AchievementManager", "TriggerEvent", Enum.Parse(trigger, "COLLECT"), "resource_food", 250f, true);
			// The Google Play button is in the settings dialog: its UI button works once the dialog has opened.
			string log = p.Run("wait 61", "click SettingsButton/button", "wait 1", "click SettingsButton/settingsView/GoogleplayButton/buttonUI");
			// achievement_hefty_eater_1's store id, at 250 of 500.
			Assert.Contains("PlayGamesPlatform: progress CggI7fnB1mAQAhAB 50", log);
			Assert.Contains("PlayGamesPlatform: achievements UI", log);
		}
	}

	[Fact]
	public void DailyRewardIsCollectedOncePerDay()
	{
		using (GameProcess p = SkipTutorial(GameProcess.Boot(data)))
		{
			// The first settings come while the new game's tutorial runs; the live events' refresh a minute later brings them again.
			Assert.False(p.Find("DailyRewardView").activeSelf);
			p.Run("wait 61");
			Assert.True(p.Find("DailyRewardView").activeSelf);
			float before = Resources(p);
			p.Run("click DailyRewardView/collectButton", "wait 3");
			Assert.True(Resources(p) > before);
			Assert.Equal("{\"Count\":1,\"Collected\":[1]}", GameData(p).Settings.Strings["dailyReward"]);
			Assert.False(p.Find("DailyRewardView").activeSelf);

			// The same day again: nothing to collect.
			Settings(p, "dailyRewardId", "1");
			Assert.False(p.Find("DailyRewardView").activeSelf);
		}
	}

	[Fact]
	public void DailyRewardStreakGrowsAndResetsAfterAGap()
	{
		using (GameProcess p = SkipTutorial(GameProcess.Boot(data)))
		{
			Settings(p, "dailyRewardId", "1");
			p.Run("click DailyRewardView/collectButton", "wait 3");
			ServerSettings(p, "{\"dailyRewardId\": \"2\"}");
			Assert.Contains("\"NA: 2\"", p.Run("tree DailyRewardView/_dayText"));
			p.Run("click DailyRewardView/collectButton", "wait 3");
			Assert.Equal("{\"Count\":2,\"Collected\":[1,2]}", GameData(p).Settings.Strings["dailyReward"]);

			ServerSettings(p, "{\"dailyRewardId\": \"5\"}");
			Assert.Contains("\"NA: 1\"", p.Run("tree DailyRewardView/_dayText"));
			p.Run("click DailyRewardView/collectButton", "wait 3");
			Assert.Equal("{\"Count\":1,\"Collected\":[5]}", GameData(p).Settings.Strings["dailyReward"]);
		}
	}

	[Fact]
	public void VideoRewardGrantsGemsAndSpacesTheNextAd()
	{
		using (GameProcess p = SkipTutorial(GameProcess.Boot(data)))
		{
			// The package (the ad's reward button) comes with the ridge discovered (want_ridge_done: World.UsePackage):
			// from 25 of its 30, one rushed run of the dev tools.
			Assert.False(p.Find("Game/campView/package").activeSelf);
			Obj(p, "explore_ridge").Discover.Amount.RawCurrent = 25f;
			p.Run("call Sandbox Sandbox.DevTools", "set StoryTester/locationInputField explore_ridge", "click StoryTester/startButton", "wait 5");
			Assert.True(p.Find("Game/campView/package/button").activeInHierarchy);

			float before = Gems(p);
			string log = p.Run("click Game/campView/package/button", "wait 1");
			Assert.Contains("Ads: video on FedUp for Video4Gems", log);
			Assert.True(p.Find("Game/campView/package/rewardView").activeSelf);
			Assert.False(p.Find("Game/campView/package/button").activeSelf);
			p.Run("click Game/campView/package/rewardView/claimButton", "wait 1");
			// AD_PARADROP_MIN 2, AD_PARADROP_MAX 10.
			Assert.InRange(Gems(p) - before, 2f, 10f);

			// The next ad waits 15 s of the clock after this one; the button looks again every 15 s.
			p.Run("wait 16");
			Assert.False(p.Find("Game/campView/package/button").activeSelf);
			AddOffset(p, TimeSpan.FromSeconds(20));
			p.Run("wait 16");
			Assert.True(p.Find("Game/campView/package/button").activeSelf);
		}
	}
}

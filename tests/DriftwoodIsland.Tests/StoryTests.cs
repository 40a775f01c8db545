using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Xunit;

// Stories and the logbook, fights, the hunt and the monster collection, through the player's commands.
public class StoryTests : IDisposable
{
	readonly string data = Path.Combine(Path.GetTempPath(), "driftwood-story-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		Directory.Delete(data, true);
	}

	static object Static(GameProcess p, string type, string method, params object[] args)
	{
		Type t = p.LoadFromAssemblyName(new AssemblyName("DriftwoodIsland")).GetType(type, true);
		foreach (MethodInfo m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
			if (m.Name == method && !m.IsGenericMethod && m.GetParameters().Length == args.Length
				&& Array.TrueForAll(m.GetParameters(), a => args[a.Position] == null || a.ParameterType.IsInstanceOfType(args[a.Position])))
				return m.Invoke(null, args);
		throw new MissingMethodException(type, method);
	}

	/// <summary>Boots and skips the new game's tutorial (which sends survivors only where it points), where the game has one.</summary>
	GameProcess Boot()
	{
		GameProcess p = GameProcess.Boot(data);
		p.Run("click Game/tutorialView/skipButton", "wait 1");
		return p;
	}

	static dynamic Get(GameProcess p, string id)
	{
		return Static(p, "DriftwoodIsland.Data.Collection", "GetObject", id);
	}

	static float Amount(GameProcess p, string id)
	{
		return Get(p, id).Amount.Current;
	}

	static int Stories(GameProcess p)
	{
		return (int)p.Get("DriftwoodIsland", "DriftwoodIsland.Data.Collection", "GetStoryCount");
	}

	/// <summary>Queues a story at the ridge with these people, as a want's story gain does (Commands.CreateStory).</summary>
	static void Story(GameProcess p, string id, params string[] people)
	{
		Type person = p.LoadFromAssemblyName(new AssemblyName("DriftwoodIsland")).GetType("DriftwoodIsland.Data.Person");
		IList list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(person));
		foreach (string name in people)
			list.Add(Get(p, name));
		Static(p, "DriftwoodIsland.Logic.Commands", "CreateStory", id, Get(p, "explore_ridge"), list, 1f);
	}

	/// <summary>The paths of the logbook's choice buttons on screen, in order.</summary>
	static List<string> Choices(GameProcess p)
	{
		List<string> paths = new List<string>();
		Walk(p.Find("LogbookView/scrollRect/m_Content"), "LogbookView/scrollRect/m_Content", "LogbookChoiceButton", paths);
		return paths;
	}

	static void Walk(dynamic go, string path, string prefix, List<string> paths)
	{
		for (int i = 0; i < go.transform.childCount; i++)
		{
			dynamic child = go.transform.GetChild(i).gameObject;
			string name = child.name;
			if (!child.activeInHierarchy)
				continue;
			if (name.StartsWith(prefix))
				paths.Add(path + "/" + name);
			Walk(child, path + "/" + name, prefix, paths);
		}
	}

	/// <summary>Clicks the logbook's choice button of that index (its prefab hooks its Button to LogbookButton.OnButtonClick).</summary>
	static string Choose(GameProcess p, int index)
	{
		return p.Run("click " + Choices(p)[index], "wait 6");
	}

	[Fact]
	public void ReadAStoryAndChoose()
	{
		using (GameProcess p = Boot())
		{
			Story(p, "story_ridge_intro", "person_robert");
			p.Run("wait 6");
			Assert.True(p.Find("LogbookView").activeSelf);
			Assert.Equal(4, Choices(p).Count);

			// The paid choice: 5 food, then 10 wood and zoe grows up; the story reads on.
			Choose(p, 0);
			Assert.Equal(45f, Amount(p, "resource_food"));
			Assert.Equal(40f, Amount(p, "resource_wood"));
			Assert.False((bool)Static(p, "DriftwoodIsland.Logic.LockExtension", "IsLocked", Get(p, "person_zoe")));
			Assert.Single(Choices(p));

			// An end choice closes the logbook, which keeps its history in its own file.
			Choose(p, 0);
			Assert.Equal(0, Stories(p));
			Assert.False(p.Find("LogbookView").activeSelf);
			Assert.True(File.Exists(Path.Combine(data, "Logbook.save")));

			// A story of text only ends at once; the logbook waits on its close row.
			Story(p, "story_ridge_note");
			p.Run("wait 6");
			Assert.Equal(0, Stories(p));
			Assert.True(p.Find("LogbookView").activeSelf);
			p.Run("click LogbookView/scrollRect/m_Content/LogbookViewItemClose001", "wait 2");
			Assert.False(p.Find("LogbookView").activeSelf);
		}
	}

	[Fact]
	public void AStoryLeftHalfWayResumesAfterARestartWithTheLogbookHistory()
	{
		using (GameProcess p = Boot())
		{
			// A finished story is kept in the logbook's file; the next one is left at its second part (the shortcut).
			Story(p, "story_ridge_intro", "person_robert");
			p.Run("wait 6");
			Choose(p, 3);
			Story(p, "story_ridge_intro", "person_robert");
			p.Run("wait 6");
			Choose(p, 2);
			Assert.Single(Choices(p));
		}
		using (GameProcess p = Boot())
		{
			p.Run("wait 6");
			Assert.Equal(1, Stories(p));
			Assert.Single(Choices(p));
			// The separator, text and answer of the finished story come from the logbook's file.
			Assert.True(p.Find("LogbookView/scrollRect/m_Content").transform.childCount > 4);
			Choose(p, 0);
			Assert.Equal(0, Stories(p));
		}
	}

	[Fact]
	public void AChoiceThatCannotBePaidIsRefusedAndEscapeLeavesWithoutGains()
	{
		using (GameProcess p = Boot())
		{
			// 2 food for a 5 food choice: nothing is paid, the missing food is offered for gems, the story stays where it is.
			Get(p, "resource_food").Amount.RawCurrent = 2f;
			Story(p, "story_ridge_intro", "person_robert");
			p.Run("wait 6");
			Choose(p, 0);
			Assert.True(p.Find("MissingView").activeSelf);
			p.Run("click Game/dialogCanvas/shade", "wait 1");
			Assert.Equal(2f, Amount(p, "resource_food"));
			Assert.Equal(30f, Amount(p, "resource_wood"));
			Assert.Equal(4, Choices(p).Count);

			Choose(p, 1);
			Assert.Equal(0, Stories(p));
			Assert.False(p.Find("LogbookView").activeSelf);
			Assert.Equal(30f, Amount(p, "resource_wood"));
		}
	}

	/// <summary>Holds the fight's attack button down for that long (its HoldButton calls OnAttackDown and OnAttackUp).</summary>
	static string Attack(GameProcess p, int seconds)
	{
		return p.Run("call FightView FightView.OnAttackDown", "wait " + seconds, "call FightView FightView.OnAttackUp", "wait 6");
	}

	static float Brawler(GameProcess p)
	{
		return ((dynamic)p.Get("DriftwoodIsland", "AchievementManager", "instance")).GetAchievement("achievement_brawler_1").counter;
	}

	[Fact]
	public void FightAnEnemyInAStory()
	{
		using (GameProcess p = Boot())
		{
			// Healing is in use (as the palms want gives it) and a story gave a potion; Robert is tired.
			Static(p, "DriftwoodIsland.Logic.Gain", "Parse", "<gain><world useHeal=\"true\"/><potions num=\"1\"/></gain>");
			Get(p, "person_robert").Energy.RawCurrent = 10f;
			Story(p, "story_wolf", "person_robert");
			p.Run("wait 6");
			Choose(p, 0);
			Assert.True(p.Find("FightView").activeSelf);
			Assert.False(p.Find("LogbookView").activeSelf);
			Assert.Contains("\"+10\"", p.Run("tree FightView/arena/enemyContainer"));

			// The heal button uses the potion on him.
			p.Run("click FightView/heal", "wait 1");
			Assert.True(Get(p, "person_robert").Energy.Current > 10f);
			Assert.Equal(0, (int)((dynamic)p.Get("DriftwoodIsland", "DriftwoodIsland.Game", "ForageView")).PotionCount);

			// Robert (fight 3) against the badger (power 2, toughness 10) wins; the win branch is read.
			Attack(p, 40);
			Assert.False(p.Find("FightView").activeSelf);
			Assert.Equal(1f, Brawler(p));
			Choose(p, 0);
			Assert.Equal(60f, Amount(p, "resource_food"));
			Assert.Equal(0, Stories(p));
		}
	}

	[Fact]
	public void AFightIsLostWithoutFightSkillOrEscaped()
	{
		using (GameProcess p = Boot())
		{
			// Without fight skill every round goes to the badger until Robert has no energy: the lose branch is read.
			foreach (dynamic skill in Get(p, "person_robert").Skills)
				if (skill.Type.ToString() == "FIGHT")
					skill.RawCurrent = 0f;
			Story(p, "story_wolf", "person_robert");
			p.Run("wait 6");
			Choose(p, 0);
			Attack(p, 40);
			Assert.False(p.Find("FightView").activeSelf);
			Assert.Equal(0f, Get(p, "person_robert").Energy.Current);
			Assert.Equal(0f, Brawler(p));
			Choose(p, 0);
			Assert.Equal(50f, Amount(p, "resource_food"));

			// The escape button leaves the fight and ends the story.
			Story(p, "story_wolf", "person_willy");
			p.Run("wait 6");
			Choose(p, 0);
			p.Run("click FightView/escape", "wait 3");
			Assert.False(p.Find("FightView").activeSelf);
			Assert.Equal(20f, Get(p, "person_willy").Energy.Current);
			Assert.Equal(0, Stories(p));
		}
	}

	static dynamic World(GameProcess p)
	{
		return ((dynamic)p.Get("DriftwoodIsland", "DriftwoodIsland.Data.Collection", "GameData")).World;
	}

	static string HuntState(GameProcess p)
	{
		return p.Get("DriftwoodIsland", "HuntManager", "GetState").ToString();
	}

	/// <summary>A saved hunt (the game keeps it in its settings strings) at this level and tier, starting and ending so many
	/// hours from now; the hunt loads it when the ridge is 20 % discovered, which unlocks it.</summary>
	static void UnlockHunt(GameProcess p, int level, int tier, int kills, double start, double end)
	{
		if (level > 0)
		{
			DateTime now = (DateTime)p.Get("DriftwoodIsland", "DriftwoodIsland.Data.Hourglass", "ProjectedNow");
			string json = "{\"Enemy\":{\"Id\":\"hunt_gremlin\",\"Uid\":0,\"MinLevel\":1,\"MaxLevel\":2147483647,\"Chance\":1},"
				+ "\"_huntStart\":\"" + Static(p, "DriftwoodIsland.Data.Hourglass", "DateTimeToString", now.AddHours(start)) + "\","
				+ "\"_huntEnd\":\"" + Static(p, "DriftwoodIsland.Data.Hourglass", "DateTimeToString", now.AddHours(end)) + "\","
				+ "\"_huntCurrent\":\"" + Static(p, "DriftwoodIsland.Data.Hourglass", "DateTimeToString", now) + "\",\"Level\":" + level + ",\"Tier\":" + tier + ",\"KillCount\":[" + kills + "]}";
			((dynamic)p.Get("DriftwoodIsland", "DriftwoodIsland.Data.Collection", "GameData")).Settings.Strings["huntSettings"] = json;
		}
		Get(p, "explore_ridge").Discover.Amount.RawCurrent = 6f;
		p.Run("wait 3");
	}

	static dynamic Hunt(GameProcess p)
	{
		return ((dynamic)p.Get("DriftwoodIsland", "HuntManager", "GetState")).Data;
	}

	/// <summary>Selects the hunt's spot on the map and drags the three people up to it; the story comes when they are back.</summary>
	static string SendToHunt(GameProcess p)
	{
		return p.Run("click Game/exploreView/containerTransform/HuntItemView001", "wait 1",
			"drag Game/peopleView/containerTransform/PersonView002 0 300", "wait 2",
			"drag Game/peopleView/containerTransform/PersonView003 0 300", "wait 2",
			"drag Game/peopleView/containerTransform/PersonView001 0 300", "wait 8");
	}

	[Fact]
	public void TakePartInTheTimedHunt()
	{
		using (GameProcess p = Boot())
		{
			UnlockHunt(p, 0, 0, 0, 0, 0);
			Assert.True((bool)World(p).UseHunt);
			Assert.False((bool)Static(p, "DriftwoodIsland.Logic.LockExtension", "IsLocked", Get(p, "build_collection")));
			Assert.Contains("Type:Active", HuntState(p));
			Assert.Contains("timerText [TextMeshProUGUI] \"05h59m\"", p.Run("tree Game/exploreView/containerTransform/HuntItemView001"));
			Choose(p, 0);

			SendToHunt(p);
			Choose(p, 0);
			Assert.True(p.Find("FightView").activeSelf);
			Attack(p, 40);
			float before = Amount(p, "resource_food") + Amount(p, "resource_wood") + Amount(p, "resource_gem") + Amount(p, "resource_essence");
			Choose(p, 0);

			// The tier's reward is paid and the next tier's story is queued for the same people.
			Assert.True(Amount(p, "resource_food") + Amount(p, "resource_wood") + Amount(p, "resource_gem") + Amount(p, "resource_essence") > before);
			Assert.Equal(2, (int)Hunt(p).Tier);
			Assert.Equal(1, (int)Hunt(p).Level);
			Assert.Equal(1, Stories(p));
		}
	}

	[Fact]
	public void TheLastTierLevelsUpWithACooldown()
	{
		using (GameProcess p = Boot())
		{
			UnlockHunt(p, 1, 3, 0, -1, 5);
			Choose(p, 0);
			SendToHunt(p);
			Choose(p, 0);
			Attack(p, 40);
			Choose(p, 0);

			// Tier 3 beaten: one kill of the gremlin, the next level at tier 1, and a new spot waiting out the cooldown.
			Assert.Equal(2, (int)Hunt(p).Level);
			Assert.Equal(1, (int)Hunt(p).Tier);
			Assert.Equal(1, (int)Hunt(p).KillCount[0]);
			Assert.Contains("Type:Waiting", HuntState(p));
			Assert.True(p.Find("Game/exploreView/containerTransform/HuntItemView001").activeSelf);
		}
	}

	[Fact]
	public void AMissedHuntCostsTwoLevelsDownToTheFirst()
	{
		using (GameProcess p = Boot())
		{
			UnlockHunt(p, 4, 2, 0, -1, 1);
			Choose(p, 0);
			// A day later (the game's TimeSkip) the hunt was missed: two levels down, and the next one is on.
			p.Run("set TimeSkip/slider 1", "call TimeSkip TimeSkip.SkipDay", "wait 2");
			Assert.Equal(2, (int)Hunt(p).Level);
			Assert.Equal(1, (int)Hunt(p).Tier);
			Assert.Contains("Type:Active", HuntState(p));
			p.Run("call TimeSkip TimeSkip.SkipDay", "wait 2");
			Assert.Equal(1, (int)Hunt(p).Level);
		}
	}

	[Fact]
	public void SkipTheHuntCooldownWithGems()
	{
		using (GameProcess p = Boot())
		{
			UnlockHunt(p, 2, 1, 0, 2, 8);
			Choose(p, 0);
			Assert.Contains("Type:Waiting", HuntState(p));
			p.Run("click Game/exploreView/containerTransform/HuntItemView001", "wait 1");
			List<string> rush = new List<string>();
			Walk(p.Find("Game/exploreView/handleView/statsContainer"), "Game/exploreView/handleView/statsContainer", "RushStatView", rush);
			Assert.Contains("50", p.Run("tree " + rush[0]));

			// 49 gems do not pay the 50 gem rush.
			Get(p, "resource_gem").Amount.RawCurrent = 49f;
			p.Run("click " + rush[0] + "/content", "wait 1");
			Assert.Contains("Type:Waiting", HuntState(p));
			Assert.Equal(49f, Amount(p, "resource_gem"));

			Get(p, "resource_gem").Amount.RawCurrent = 50f;
			p.Run("click " + rush[0] + "/content", "wait 1");
			Assert.Contains("Type:Active", HuntState(p));
			Assert.Equal(0f, Amount(p, "resource_gem"));
		}
	}

	[Fact]
	public void ViewTheMonsterCollection()
	{
		using (GameProcess p = Boot())
		{
			// A saved hunt at tier 2 with 3 gremlin kills; the hunt unlocks the collection building.
			UnlockHunt(p, 2, 2, 3, -1, 5);
			Choose(p, 0);
			string collection = p.Run("tree Game/buildView/huntCategory/content/CollectionView001");
			Assert.Contains("CollectableView001 [CollectableView]", collection);
			Assert.Contains("nameText [TextMeshProUGUI] \"NA: 3\"", collection);
			Assert.Contains("collectionTitle [TextMeshProUGUI] \"NA: +3\"", collection);

			// The hunt's spot shows its tier in the handle's score view.
			p.Run("click Game/exploreView/containerTransform/HuntItemView001", "wait 1");
			object score = p.Find("Game/exploreView/handleView/huntScoreView").GetComponent(p.LoadFromAssemblyName(new AssemblyName("DriftwoodIsland")).GetType("HuntScoreView"));
			Assert.Equal(2, score.GetType().GetField("_tier", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(score));
		}
	}
}

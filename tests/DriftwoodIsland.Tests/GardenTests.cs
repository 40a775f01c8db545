using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

// The garden mini-game, the winter garden of a story, card packs and survivors unlocked with
// essence, played with the player's commands on the objects that the start creates.
public class GardenTests : IDisposable
{
	const string Bear = "Game/shopView/personCategory/essenceContainer/essence_shop_item_bear_";

	readonly string data = Path.Combine(Path.GetTempPath(), "driftwood-garden-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		Directory.Delete(data, true);
	}

	[Fact]
	public void GardenOpensFromItsButtonGrowsALevelAndKeepsIt()
	{
		using (GameProcess p = Boot())
		{
			Assert.False(p.Find("GardenButton/button").activeSelf);
			p.Run("call Sandbox Sandbox.UseGarden", "wait 1");
			Assert.True(p.Find("GardenButton/button").activeSelf);
			Assert.True(Model(p, "bird_cage").Lock.State);
			int people = Count(p, "person");
			float essence = Amount(p, "resource_essence");

			Assert.Contains("story_tinker_garden_intro", p.Run("click GardenButton/button", "wait 2"));
			Grow(p, Garden(p));
			// The reward is a bird or essence; the first level unlocks the bird cage.
			Assert.True(Count(p, "person") == people + 1 ^ Amount(p, "resource_essence") > essence);
			Assert.False(Model(p, "bird_cage").Lock.State);
			Assert.False(p.Find(View(p, "BirdCageInfoView")).activeSelf);
			p.Run("wait 2", "click " + Garden(p) + "/closePopup", "click " + Garden(p) + "/close", "wait 2");
			Assert.True(p.Find(View(p, "BirdCageInfoView")).activeSelf);
			Assert.Contains("\"levelId\":2", (string)p.Get("DriftwoodIsland", "DriftwoodIsland.Data.Collection", "LoadGardenData", "garden"));
		}
		using (GameProcess p = Boot())
		{
			p.Run("click GardenButton/button", "wait 2");
			Assert.StartsWith("Level 2 ", Status(p, Garden(p)));
		}
	}

	[Fact]
	public void GardenWatersOnlyUngrownPlotsOfAnOpenLevel()
	{
		using (GameProcess p = OpenGarden())
		{
			p.Run("click " + Garden(p) + "/plot0", "click " + Garden(p) + "/plot0", "click " + Garden(p) + "/plot0");
			Assert.Equal("Level 1  Moves 9  Plots 3/3 0/3 0/3", Status(p, Garden(p)));
			Assert.Contains("cannot be watered", p.Run("click " + Garden(p) + "/plot0"));
			Assert.Equal("Level 1  Moves 9  Plots 3/3 0/3 0/3", Status(p, Garden(p)));
			p.Run("click " + Garden(p) + "/retry");
			Assert.Equal("Level 1  Moves 12  Plots 0/3 0/3 0/3", Status(p, Garden(p)));

			// A grown level waits for its reward popup: no watering, no bought moves, no retry.
			Grow(p, Garden(p));
			string grown = Status(p, Garden(p));
			p.Run("click " + Garden(p) + "/plot0", "click " + Garden(p) + "/buyMoves", "click " + Garden(p) + "/retry");
			Assert.Equal(grown, Status(p, Garden(p)));
			Assert.Equal(50f, Amount(p, "resource_gem"));
			p.Run("wait 2", "click " + Garden(p) + "/closePopup");
			Assert.Equal("Level 2  Moves 15  Plots 0/3 0/3 0/3 0/3", Status(p, Garden(p)));
		}
	}

	[Fact]
	public void ShortOfGemsTheGardenAndTheCardPackOpenTheMissingView()
	{
		using (GameProcess p = OpenGarden())
		{
			for (int i = 0; i < 5; i++)
				p.Run("click " + Garden(p) + "/buyMoves");
			Assert.Equal(0f, Amount(p, "resource_gem"));
			Assert.StartsWith("Level 1  Moves 37 ", Status(p, Garden(p)));
			Assert.False(p.Find(View(p, "MissingView")).activeSelf);

			p.Run("click " + Garden(p) + "/buyMoves", "wait 1");
			Assert.True(p.Find(View(p, "MissingView")).activeSelf);
			Assert.StartsWith("Level 1  Moves 37 ", Status(p, Garden(p)));

			p.Run("click Game/dialogCanvas/shade", "wait 1");
			Assert.False(p.Find(View(p, "MissingView")).activeSelf);
			p.Run("click " + Garden(p) + "/openPack", "wait 1");
			int people = Count(p, "person");
			float essence = Amount(p, "resource_essence");
			p.Run("click " + View(p, "CardPackView") + "/buyImage", "wait 2");
			Assert.True(p.Find(View(p, "MissingView")).activeSelf);
			Assert.Equal(people, Count(p, "person"));
			Assert.Equal(essence, Amount(p, "resource_essence"));
		}
	}

	[Fact]
	public void CardPackFromTheGardenIsPaidAndOpened()
	{
		using (GameProcess p = OpenGarden())
		{
			p.Run("click " + Garden(p) + "/openPack", "wait 1");
			Assert.True(p.Find(View(p, "CardPackView")).activeSelf);
			int people = Count(p, "person");
			float essence = Amount(p, "resource_essence");

			p.Run("click " + View(p, "CardPackView") + "/buyImage", "wait 3");
			Assert.Equal(0f, Amount(p, "resource_gem"));
			// Three cards: each a bird, or essence of 10, 40 or 200.
			int birds = Count(p, "person") - people;
			float gained = Amount(p, "resource_essence") - essence;
			Assert.InRange(birds, 0, 3);
			Assert.True(birds == 3 ? gained == 0f : gained >= 10f * (3 - birds), birds + " birds, " + gained + " essence");
			p.Run("click Game/dialogCanvas/shade", "wait 1");
			Assert.False(p.Find(View(p, "CardPackView")).activeSelf);
		}
	}

	[Fact]
	public void EssenceUnlocksASurvivorAndShortOfItOpensTheCardPack()
	{
		using (GameProcess p = Boot())
		{
			((dynamic)p.Get("DriftwoodIsland", "DriftwoodIsland.Data.Collection", "GameData")).World.UseEssence = true;
			p.Run("click PeopleButton/button", "wait 1");
			Assert.Equal(0f, (float)Model(p, "person_bear").Lock.Count);
			Assert.False(p.Find(View(p, "CardPackView")).activeSelf);

			p.Run("click " + Bear + "/button", "wait 1");
			Assert.True(p.Find(View(p, "CardPackView")).activeSelf);
			Assert.Equal(10f, Amount(p, "resource_essence"));
			Assert.Equal(0f, (float)Model(p, "person_bear").Lock.Count);

			p.Run("click Game/dialogCanvas/shade", "wait 1");
			Model(p, "resource_essence").Amount.RawCurrent = 60f;
			p.Run("click " + Bear + "/button", "wait 1");
			Assert.Equal(10f, Amount(p, "resource_essence"));
			Assert.False(Model(p, "person_bear").Lock.State);
			Assert.NotEqual(0f, (float)Model(p, "person_bear").Lock.Count);
		}
	}

	[Fact]
	public void WinterGardenOfAStoryGivesItsBirdsAndReturnsToItsWinBranch()
	{
		using (GameProcess p = OpenWinter())
		{
			for (int level = 1; level <= 3; level++)
			{
				Grow(p, Winter(p));
				p.Run("wait 2", "click " + Winter(p) + "/closePopup", "wait 1");
			}
			Assert.Null(p.Find(Winter(p)));
			// The last level's bird comes to the stack once, after the dialog: the stack shows one card, no animation's
			// card left over.
			Assert.Single(Regex.Matches(p.Run("wait 5", "tree Game/peopleView/containerTransform"), @"(?m)^  \w+View\d+ \["));

			// The win story's choice gains 10 essence.
			p.Run("wait 2");
			float essence = Amount(p, "resource_essence");
			p.Run("click " + LastChoice(p), "wait 2");
			Assert.Equal(essence + 10f, Amount(p, "resource_essence"));
		}
	}

	[Fact]
	public void WinterGardenClosedEarlyTakesTheLoseBranch()
	{
		using (GameProcess p = OpenWinter())
		{
			Grow(p, Winter(p));
			Assert.Null(LastChoice(p));
			p.Run("wait 2", "click " + Winter(p) + "/closePopup", "click " + Winter(p) + "/close", "wait 3");
			Assert.Null(p.Find(Winter(p)));
			Assert.NotNull(LastChoice(p));

			float essence = Amount(p, "resource_essence");
			p.Run("click " + LastChoice(p), "wait 2");
			Assert.Equal(essence, Amount(p, "resource_essence"));
		}
	}

	[Fact]
	public void WinterGardenInFreePlayGoesOnFromItsSavedProgress()
	{
		using (GameProcess p = Boot())
		{
			p.Run("call DialogGardenWinter DialogGardenWinter.Show", "wait 2");
			p.Run("click " + Winter(p) + "/plot0", "click " + Winter(p) + "/plot1");
			string status = Status(p, Winter(p));
			p.Run("click " + Winter(p) + "/close", "wait 2", "call DialogGardenWinter DialogGardenWinter.Show", "wait 2");
			Assert.Equal(status, Status(p, Winter(p)));
		}
	}

	/// <summary>Boots and skips a new game's tutorial, which keeps the garden, the shop and the survivors' unlocks shut.</summary>
	GameProcess Boot()
	{
		GameProcess p = GameProcess.Boot(data);
		if ((bool)p.Find("Game/tutorialView/skipButton").activeInHierarchy)
			p.Run("click Game/tutorialView/skipButton", "wait 1");
		return p;
	}

	/// <summary>Boots a new game, unlocks the garden with the scene's dev tools and opens it from its button.</summary>
	GameProcess OpenGarden()
	{
		GameProcess p = Boot();
		p.Run("call Sandbox Sandbox.UseGarden", "wait 1", "click GardenButton/button", "wait 2");
		Assert.Equal("Level 1  Moves 12  Plots 0/3 0/3 0/3", Status(p, Garden(p)));
		return p;
	}

	/// <summary>Boots a new game, queues the winter garden story with the scene's dev tools and takes its garden choice.</summary>
	GameProcess OpenWinter()
	{
		GameProcess p = Boot();
		// Every reward is a bird.
		p.Get("DriftwoodIsland", "GlobalSettings", "SetString", "gardenWinterSettings", "{\"essenceChance\":0}");
		p.Run("call Sandbox Sandbox.CreateStory", "wait 3");
		p.Run("click " + LastChoice(p), "wait 3");
		Assert.Equal("Level 1  Moves 12  Plots 0/3 0/3 0/3", Status(p, Winter(p)));
		return p;
	}

	/// <summary>Waters the first plot not yet grown until the level is grown (a watering may wilt another plot).</summary>
	static void Grow(GameProcess p, string garden)
	{
		string level = Status(p, garden).Split("  ")[0];
		for (int i = 0; i < 100; i++)
		{
			string status = Status(p, garden);
			if (status.EndsWith("Grown!") || !status.StartsWith(level + " "))
				return;
			if (status.EndsWith("Out of moves"))
			{
				p.Run("click " + garden + "/retry");
				continue;
			}
			string[] plots = Regex.Match(status, @"Plots ([\d/ ]+)").Groups[1].Value.Trim().Split(' ');
			int plot = Array.FindIndex(plots, s => s.Split('/')[0] != s.Split('/')[1]);
			p.Run("click " + garden + "/plot" + plot);
		}
		Assert.Fail("the level did not grow: " + Status(p, garden));
	}

	/// <summary>The path of a view that sets a static instance (the scene may put it under a canvas).</summary>
	static string View(GameProcess p, string type)
	{
		dynamic view = p.Get("DriftwoodIsland", type, "instance");
		return (string)p.Get("Stubs", "UnityEngine.Engine", "PathOf", view.gameObject);
	}

	static string Garden(GameProcess p)
	{
		return View(p, "DriftwoodIsland.DialogGarden") + "/GameGarden(Clone)";
	}

	static string Winter(GameProcess p)
	{
		return View(p, "DriftwoodIsland.DialogGardenWinter") + "/GameGardenWinter(Clone)";
	}

	static string Log(GameProcess p)
	{
		return View(p, "DriftwoodIsland.LogbookView") + "/scrollRect/m_Content";
	}

	static string Status(GameProcess p, string garden)
	{
		return Regex.Match(p.Run("tree " + garden + "/status"), "\"(.*)\"").Groups[1].Value;
	}

	/// <summary>The path of the first button of the logbook's last choice that still has buttons.</summary>
	static string LastChoice(GameProcess p)
	{
		string choice = null, button = null;
		foreach (string line in p.Run("tree " + Log(p)).Split('\n'))
		{
			Match m = Regex.Match(line, @"^\s*(LogbookViewItemChoice\d+|LogbookChoiceButton\d+) ");
			if (!m.Success)
				continue;
			if (m.Groups[1].Value.StartsWith("LogbookViewItemChoice"))
				choice = m.Groups[1].Value;
			else if (button == null || !button.StartsWith(Log(p) + "/" + choice + "/"))
				button = Log(p) + "/" + choice + "/buttonHolder/" + m.Groups[1].Value;
		}
		return button;
	}

	static dynamic Model(GameProcess p, string id)
	{
		return Collection(p, "GetObject", id);
	}

	static float Amount(GameProcess p, string id)
	{
		return (float)Model(p, id).Amount.Current;
	}

	static int Count(GameProcess p, string group)
	{
		return ((ICollection)Collection(p, "GetGroup", group)).Count;
	}

	/// <summary>Collection's GetObject or GetGroup by id (not the generic one).</summary>
	static object Collection(GameProcess p, string method, string id)
	{
		Type collection = p.LoadFromAssemblyName(new AssemblyName("DriftwoodIsland")).GetType("DriftwoodIsland.Data.Collection");
		MethodInfo m = Array.Find(collection.GetMethods(), x => x.Name == method && !x.IsGenericMethodDefinition && x.GetParameters().Length == 1);
		return m.Invoke(null, new object[] { id });
	}
}

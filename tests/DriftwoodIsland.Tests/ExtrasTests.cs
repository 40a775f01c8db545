using System;
using System.IO;
using Xunit;

// The extras around the core loop: the steam engine, the message in a bottle, mech parts and mechs, birds and fish.
public class ExtrasTests : IDisposable
{
	readonly string data = Path.Combine(Path.GetTempPath(), "driftwood-extras-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		if (Directory.Exists(data))
			Directory.Delete(data, true);
	}

	static dynamic World(GameProcess p)
	{
		return ((dynamic)p.Get("DriftwoodIsland", "DriftwoodIsland.Data.Collection", "GameData")).World;
	}

	static dynamic Item(GameProcess p, string id)
	{
		return ((dynamic)p.Get("DriftwoodIsland", "DriftwoodIsland.Data.Collection", "GameData")).Objects[id];
	}

	static string Gems(GameProcess p)
	{
		string tree = p.Run("tree Game/resourcesView/containerTransform/GemResourceView001/statText");
		return tree.Substring(tree.IndexOf('"')).Trim().Trim('"');
	}

	[Fact]
	public void SteamEngineRunsFreeFirstThenForGems()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			p.Run("call Sandbox Sandbox.UseSteamEngine", "call Game Game.Refresh", "click Game/campView/steamEngine/button");
			Assert.Contains("\"0 ", p.Run("tree Game/popupView/container"));
			p.Run("click Game/popupView/container/steamEngine/button", "wait 1");
			dynamic effect = World(p).TimeMashineEffect;
			Assert.Equal(TimeSpan.FromHours(1), effect.EffectEnd - effect.EffectStart);
			Assert.Equal(TimeSpan.FromHours(24), effect.CooldownEnd - effect.CooldownStart);
			Assert.Equal("50", Gems(p));
			// Running or cooling down, the machine offers no popup.
			p.Run("click Game/campView/steamEngine/button");
			Assert.Null(p.Find("Game/popupView/container/steamEngine"));

			p.Run("set TimeSkip/slider 1", "call TimeSkip TimeSkip.SkipDay", "call TimeSkip TimeSkip.SkipHour", "wait 1",
				"click Game/campView/steamEngine/button");
			Assert.Contains("\"20 ", p.Run("tree Game/popupView/container"));
			p.Run("click Game/popupView/container/steamEngine/button", "wait 1");
			Assert.Equal("30", Gems(p));
			Assert.True(World(p).TimeMashineEffect.EffectEnd > effect.CooldownEnd);
		}
	}

	[Fact]
	public void BottleVideoBeginsTheBoost()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			// Before the world uses bottles, the bottle offers nothing.
			p.Run("wait 11", "click Game/campView/bottle");
			Assert.Null(p.Find("Game/popupView/container/bottle"));
			p.Run("call Sandbox Sandbox.UseBottle", "wait 11", "click Game/campView/bottle");
			string log = p.Run("click Game/popupView/container/bottle/button", "wait 1");
			Assert.Contains("Ads: video on Bottle Screen", log);
			dynamic effect = World(p).BottleEffect;
			Assert.Equal(TimeSpan.FromHours(4), effect.EffectEnd - effect.EffectStart);
			Assert.Equal(TimeSpan.FromHours(8), effect.CooldownEnd - effect.CooldownStart);
			// While the boost runs, the bottle offers no other video.
			p.Run("wait 11", "click Game/campView/bottle");
			Assert.Null(p.Find("Game/popupView/container/bottle"));
		}
	}

	/// <summary>The three survivors of the stack, dragged up to the selected location one by one.</summary>
	static void ThrowAllUp(GameProcess p)
	{
		for (int i = 0; i < 3; i++)
			p.Run("drag Game/peopleView/containerTransform/" + ((dynamic)p.Get("DriftwoodIsland", "DriftwoodIsland.Game", "PeopleView")).CurrentView.gameObject.name + " 0 300", "wait 1");
	}

	const string Log = "LogbookView/scrollRect/m_Content";

	/// <summary>Clicks the last button of the logbook's open choice (the story's end) and waits for the next story.</summary>
	static void EndStory(GameProcess p)
	{
		string choice = null, button = null;
		foreach (string line in p.Run("tree " + Log).Split('\n'))
		{
			string name = line.Trim().Split(' ')[0];
			if (name.StartsWith("LogbookViewItemChoice"))
				choice = name;
			else if (name.StartsWith("LogbookChoiceButton"))
				button = choice + "/buttonHolder/" + name;
		}
		p.Run("click " + Log + "/" + button, "wait 5");
	}

	[Fact]
	public void SearchFindsAPartAndTheFindsStoryShopSellsAnother()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			// A ridge one run short of discovered (as after the first run), whose search finds a gear on every roll.
			dynamic ridge = Item(p, "explore_ridge");
			ridge.Discover.Amount.RawCurrent = 15f;
			ridge.Search.Parts[0].Chance = 1f;
			p.Run("click Game/tutorialView/skipButton", "call Sandbox Sandbox.UseParts", "set TimeSkip/slider 1", "wait 1");
			ThrowAllUp(p);
			// The discovery starts the ridge's and the hunt's stories; they are read to their ends before the search.
			p.Run("call TimeSkip TimeSkip.SkipHour", "wait 6");
			EndStory(p);
			EndStory(p);
			Assert.True((bool)ridge.Discover.Lock.State);
			ThrowAllUp(p);
			p.Run("call TimeSkip TimeSkip.SkipHour", "wait 6");
			Assert.Equal(2f, (float)ridge.Search.Parts[0].Current);
			// The find's story shops the ridge's parts: with too few gems the spring opens the missing view.
			string shop = "click " + Log + "/LogbookViewItemChoice003/addonHolder/LogbookPartShopAddon001/buttons[1]";
			Item(p, "resource_gem").Amount.RawCurrent = 30f;
			p.Run(shop, "wait 1");
			Assert.True((bool)p.Find("MissingView").activeSelf);
			Assert.Equal(0f, (float)Item(p, "part_spring").Amount.Current);
			p.Run("click Game/dialogCanvas/shade", "wait 1");
			Item(p, "resource_gem").Amount.RawCurrent = 50f;
			p.Run(shop, "wait 1");
			Assert.Equal("10", Gems(p));
			Assert.Equal(1f, (float)Item(p, "part_spring").Amount.Current);
			Assert.Equal(0f, (float)ridge.Search.Parts[1].Current);
			// Taking the find gains the gear.
			EndStory(p);
			Assert.Equal(1f, (float)Item(p, "part_gear").Amount.Current);
		}
	}

	[Fact]
	public void PartBoughtFromItsPopupAndCrewEntersTheMech()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			p.Run("click Game/tutorialView/skipButton", "call Sandbox Sandbox.UseParts", "call Sandbox Sandbox.Unlock part_gear", "wait 1",
				"click Game/partsView/containerTransform/PartView001",
				"click Game/popupView/container/part_gear/buyButton", "wait 1");
			Assert.Equal(1f, (float)Item(p, "part_gear").Amount.Current);
			Assert.Equal("25", Gems(p));
			// With too few gems the part is not bought.
			Item(p, "resource_gem").Amount.RawCurrent = 10f;
			p.Run("click Game/partsView/containerTransform/PartView001", "click Game/popupView/container/part_gear/buyButton");
			Assert.Equal(1f, (float)Item(p, "part_gear").Amount.Current);

			dynamic mech = Item(p, "mech_2");
			p.Run("call Sandbox Sandbox.Unlock labor_mech_2", "wait 1", "click Game/laborView/containerTransform/MechAssemblyView001",
				"drag Game/peopleView/containerTransform/PersonView002 300 0", "wait 1",
				"click Game/laborView/containerTransform/MechAssemblyView001/enterButton", "wait 1");
			Assert.False(mech.Lock.State);
			Assert.Equal(1, mech.Crew.Count);
			Assert.Equal(5f, (float)mech.Skills[0].Max);
			Assert.Contains("\"1/3\"", p.Run("tree Game/peopleView/groupControls"));
			p.Run("click Game/laborView/containerTransform/MechAssemblyView001/exitButton", "wait 1");
			Assert.True(mech.Lock.State);
			Assert.Contains("\"1/2\"", p.Run("tree Game/peopleView/groupControls"));
		}
	}

	[Fact]
	public void BirdsWorkOnlyTheBirdCageAndFishSpawn()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			p.Run("click Game/tutorialView/skipButton", "call Sandbox Sandbox.GenerateBird FORAGE RARITY_COMMON", "call Sandbox Sandbox.Unlock bird_cage", "wait 1");
			Assert.NotNull(p.Find("Game/peopleView/containerTransform/PersonBirdView001"));
			// A bird is refused by a forest labor, and taken by the bird cage.
			p.Run("click Game/laborView/containerTransform/LaborView001", "drag Game/peopleView/containerTransform/PersonBirdView001 300 0", "wait 1");
			Assert.Contains("\"1/4\"", p.Run("tree Game/peopleView/groupControls"));
			p.Run("click Game/laborView/containerTransform/BirdCageView001", "drag Game/peopleView/containerTransform/PersonBirdView001 300 0", "wait 1");
			Assert.Contains("\"1/3\"", p.Run("tree Game/laborView/containerTransform/BirdCageView001"));
			// A person is refused by the bird cage.
			Assert.Contains("Game.TryToLabor = False", p.Run("call Game Game.TryToLabor"));

			p.Run("click FishTap");
			dynamic fish = p.Find("FishTap/Fish001");
			Assert.True(fish.activeInHierarchy);
			p.Run("wait 1.2");
			Assert.False(fish.activeInHierarchy);
		}
	}
}

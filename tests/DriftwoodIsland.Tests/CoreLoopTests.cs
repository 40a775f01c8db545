using System;
using System.IO;
using System.Reflection;
using Xunit;

// The core loop from the start: the survivor stack, explore, forage, labor, build, instant buy, rush, missing
// resources, rehab, offline labor, back and close, wants. Each test boots a new game and plays it with typed commands.
public class CoreLoopTests : IDisposable
{
	readonly string data = Path.Combine(Path.GetTempPath(), "driftwood-core-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		if (Directory.Exists(data))
			Directory.Delete(data, true);
	}

	static Type T(GameProcess p, string name)
	{
		return p.LoadFromAssemblyName(new AssemblyName(name.StartsWith("UnityEngine") ? "Stubs" : "DriftwoodIsland")).GetType(name, true);
	}

	/// <summary>The cookbook object of that id in the running game.</summary>
	static dynamic Obj(GameProcess p, string id)
	{
		return T(p, "DriftwoodIsland.Data.Collection").GetMethod("GetObject", 0, new[] { typeof(string) }).Invoke(null, new object[] { id });
	}

	/// <summary>Boots a new game and skips its tutorial (which sends survivors only where it points).</summary>
	static GameProcess Boot(string data)
	{
		GameProcess p = GameProcess.Boot(data);
		p.Run("click Game/tutorialView/skipButton", "wait 1");
		return p;
	}

	static float Stock(GameProcess p, string id)
	{
		return (float)Obj(p, id).Amount.Current;
	}

	static dynamic View(GameProcess p, string path, string type)
	{
		return p.Find(path).GetComponent(T(p, type));
	}

	static dynamic People(GameProcess p)
	{
		return View(p, "Game/peopleView", "DriftwoodIsland.PeopleView");
	}

	/// <summary>Drags the top survivor card by the offset (up explores, left forages, right labors, down builds).</summary>
	static string Throw(GameProcess p, int dx, int dy)
	{
		return p.Run("drag Game/peopleView/containerTransform/" + People(p).CurrentView.gameObject.name + " " + dx + " " + dy, "wait 1");
	}

	/// <summary>The path of the child under container whose view of that type shows the model of that id.</summary>
	static string Item(GameProcess p, string container, string type, string id)
	{
		dynamic t = p.Find(container).transform;
		for (int i = 0; i < t.childCount; i++)
		{
			dynamic view = t.GetChild(i).gameObject.GetComponent(T(p, type));
			if (view != null && view.Model != null && view.Model.Id == id)
				return container + "/" + t.GetChild(i).gameObject.name;
		}
		throw new ArgumentException("no view of " + id + " under " + container);
	}

	static void SkipHour(GameProcess p)
	{
		p.Run("set TimeSkip/slider 1", "call TimeSkip TimeSkip.SkipHour", "wait 3");
	}

	static bool Open(GameProcess p, string path)
	{
		return p.Find(path).activeSelf;
	}

	const string Choice = "LogbookView/scrollRect/m_Content/LogbookViewItemChoice00";
	const string End = "/buttonHolder/LogbookChoiceButton004";

	/// <summary>Clicks the last (or the first) button of the story choice shown last in the logbook.</summary>
	static void Choose(GameProcess p, bool first = false)
	{
		p.Run("wait 10");
		string path = "LogbookView/scrollRect/m_Content";
		dynamic content = p.Find(path).transform;
		path += "/" + content.GetChild(content.childCount - 1).gameObject.name + "/buttonHolder";
		dynamic holder = p.Find(path).transform;
		p.Run("click " + path + "/" + holder.GetChild(first ? 0 : holder.childCount - 1).gameObject.name, "wait 1");
	}

	[Fact]
	public void ArrowsBrowseTheSurvivorStack()
	{
		using (GameProcess p = Boot(data))
		{
			string first = People(p).CurrentModel.Id;
			p.Run("click Game/peopleView/groupControls/right");
			Assert.NotEqual(first, (string)People(p).CurrentModel.Id);
			Assert.Contains("\"2/3\"", p.Run("tree Game/peopleView/groupControls"));
			p.Run("click Game/peopleView/groupControls/left");
			Assert.Equal(first, (string)People(p).CurrentModel.Id);
		}
	}

	[Fact]
	public void ThrowingTheStackUpExploresUntilTheRidgeIsDiscoveredAndItsWantUnlocksTheMeadow()
	{
		using (GameProcess p = Boot(data))
		{
			for (int i = 0; i < 3; i++)
				Throw(p, 0, 300);
			dynamic ridge = Obj(p, "explore_ridge");
			Assert.Equal("Active", ridge.Assignment.State.ToString());
			Assert.Equal(48f, Stock(p, "resource_food"));
			SkipHour(p);
			// One run of the three brings half of the ridge's discovery, which starts its story and the hunt's; once
			// they are read to their ends, a second run completes the discovery.
			Assert.Equal(15f, (float)ridge.Discover.Amount.Current);
			p.Run("wait 3", "click " + Choice + "1" + End, "wait 5", "click " + Choice + "2" + End, "wait 5");
			for (int i = 0; i < 3; i++)
				Throw(p, 0, 300);
			SkipHour(p);
			Assert.Equal(30f, (float)ridge.Discover.Amount.Current);
			Assert.True(ridge.Discover.Lock.State);
			Assert.False(ridge.Search.Lock.State);
			Assert.False(Obj(p, "explore_meadow").Lock.State);
			Assert.Equal(3, (int)People(p).Total);

			// The meadow's want turns parts on, and then the ridge can be searched.
			p.Run("wait 10");
			foreach (string explore in new[] { "explore_meadow", "explore_ridge" })
			{
				p.Run("click " + Item(p, "Game/exploreView/containerTransform", "DriftwoodIsland.ExploreView", explore));
				for (int i = 0; i < 3; i++)
					Throw(p, 0, 300);
				SkipHour(p);
			}
			// Commands.Search tells its finds as a story whose choice gains them.
			dynamic stories = T(p, "DriftwoodIsland.Data.Collection").GetMethod("GetStories").Invoke(null, null);
			dynamic search = stories[stories.Count - 1];
			Assert.Equal("search", (string)search.Generated);
			var finds = System.Text.RegularExpressions.Regex.Matches((string)search.Telling, "itemModifier id=\"(\\w+)\" current=\"(\\d+)\"");
			Assert.NotEmpty(finds);
			float before = Stock(p, finds[0].Groups[1].Value);
			Choose(p);
			Assert.Equal(before + float.Parse(finds[0].Groups[2].Value), Stock(p, finds[0].Groups[1].Value));
		}
	}

	[Fact]
	public void ForagingFoodGainsItWhenTheAmountFills()
	{
		using (GameProcess p = Boot(data))
		{
			p.Run("click " + Item(p, "Game/forageView/containerTransform", "DriftwoodIsland.ForageView", "forage_food"));
			for (int i = 0; i < 3; i++)
				Throw(p, -300, 0);
			SkipHour(p);
			Assert.Equal(70f, Stock(p, "resource_food"));
		}
	}

	/// <summary>Opens the equipment forage (the tool and hat forages open once the campfire is built) and taps it.</summary>
	static void Offer(GameProcess p, string forage)
	{
		p.Run("call Sandbox Sandbox.Unlock " + forage, "wait 1");
		p.Run("click " + Item(p, "Game/forageView/containerTransform", "DriftwoodIsland.ForageView", forage));
	}

	/// <summary>Offers the equipment forage and throws the first card onto it, which equips at once: the card stays in the
	/// stack. The card's survivor.</summary>
	static dynamic Equip(GameProcess p, string forage)
	{
		dynamic person = People(p).CurrentModel;
		Offer(p, forage);
		Throw(p, -300, 0);
		p.Run("wait 2");
		Assert.Equal(3, (int)People(p).Total);
		return person;
	}

	[Fact]
	public void ThrowingOntoAToolEquipsItAtOnceAndItsBonusSpeedsTheBuild()
	{
		using (GameProcess p = Boot(data))
		{
			dynamic person = Equip(p, "forage_axe");
			Assert.Equal("tool_axe", (string)person.Equipment.Tool.Id);
			// The axe's +2 BUILD counts above the skill's maximum of 5: one run (the others at the station) builds 7 of
			// the campfire's 10.
			Assert.Equal((string)person.Id, (string)People(p).CurrentModel.Id);
			Throw(p, 0, -300);
			Throw(p, 300, 0);
			Throw(p, 300, 0);
			SkipHour(p);
			Assert.Equal(7f, (float)Obj(p, "build_campfire").Amount.Current);
		}
	}

	[Fact]
	public void AWornHatRedrawsTheCardOverTheHairAndTheCardStays()
	{
		using (GameProcess p = Boot(data))
		{
			// The equipment is worn at the game's work tick (once a second; a worker at the wood station marks each with the
			// station's End). A tick's frames less the drag's 11 put the tick in the frame after the drop: worn then, the
			// survivor is never seen to leave the stack, so the card stays and must redraw.
			Throw(p, 300, 0);
			dynamic person = People(p).CurrentModel;
			Offer(p, "forage_cap");
			ToTick(p);
			for (int i = ToTick(p); i > 11; i--)
				p.Run("wait 0.01");
			string card = "Game/peopleView/containerTransform/" + People(p).CurrentView.gameObject.name;
			p.Run("drag " + card + " -300 0");
			Assert.Equal("hat_cap", (string)person.Equipment.Hat.Id);
			string tree = p.Run("wait 1", "tree " + card);
			Assert.Contains("hatImage [Image]", tree);
			Assert.Contains("headWithHat [Image]", tree);
		}
	}

	/// <summary>Runs frames through the next work tick; how many.</summary>
	static int ToTick(GameProcess p)
	{
		dynamic station = Obj(p, "labor_wood_1").Assignment;
		DateTime end = station.End;
		int frames = 0;
		while (station.End == end && frames++ < 60)
			p.Run("wait 0.01");
		return frames;
	}

	[Fact]
	public void AStaffedLaborStationProducesOverTimeAndTakesNoMoreThanItsSlots()
	{
		using (GameProcess p = Boot(data))
		{
			Throw(p, 300, 0);
			Throw(p, 300, 0);
			Throw(p, 300, 0);
			Assert.Equal(2, (int)Obj(p, "labor_wood_1").Assignment.People.Count);
			Assert.Equal(1, (int)People(p).Total);
			SkipHour(p);
			// Two workers with FORAGE 5 and the base factor 1: 11 wood an hour.
			Assert.Equal(41f, Stock(p, "resource_wood"), 0);
		}
	}

	[Fact]
	public void ASlotClickTakesTheWorkerOffTheStation()
	{
		using (GameProcess p = Boot(data))
		{
			Throw(p, 300, 0);
			string labor = Item(p, "Game/laborView/containerTransform", "DriftwoodIsland.LaborView", "labor_wood_1");
			p.Run("click " + labor + "/statsContainer/PersonSlotStatView001/button", "wait 1");
			Assert.Equal(0, (int)Obj(p, "labor_wood_1").Assignment.People.Count);
			Assert.Equal(3, (int)People(p).Total);
		}
	}

	[Fact]
	public void ThrowingDownBuildsTheCampfireWhichShowsInCampAndUnlocksTheWorkshop()
	{
		using (GameProcess p = Boot(data))
		{
			for (int i = 0; i < 3; i++)
				Throw(p, 0, -300);
			Assert.Equal(20f, Stock(p, "resource_wood"));
			SkipHour(p);
			Assert.NotNull(p.Find("Game/campView/container/build_campfire"));
			Assert.False(Obj(p, "build_workshop").Lock.State);
			// The campfire's want raises every survivor's energy maximum by 5.
			Assert.Equal(25f, (float)People(p).CurrentModel.Energy.Max);
		}
	}

	[Fact]
	public void BuyNowBuildsWithGemsAndAboveTheThresholdAsksFirst()
	{
		using (GameProcess p = Boot(data))
		{
			string house = Item(p, "Game/buildView/buildingsCategory/content", "DriftwoodIsland.BuildView", "build_house_1");
			p.Run("click " + house + "/buyNow", "wait 3");
			Assert.Equal(40f, Stock(p, "resource_gem"));
			Assert.NotNull(p.Find("Game/campView/container/build_house_1"));
			// The house's want upgrades it to the next tier.
			Assert.False(Obj(p, "build_house_2").Lock.State);

			p.Get("DriftwoodIsland", "GlobalSettings", "SetString", "RUSH_CONFIRM_THRESHOLD", "1");
			string campfire = Item(p, "Game/buildView/buildingsCategory/content", "DriftwoodIsland.BuildView", "build_campfire");
			p.Run("click " + campfire + "/buyNow", "wait 1");
			Assert.True(Open(p, "ConfirmationView"));
			Assert.Equal(40f, Stock(p, "resource_gem"));
			p.Run("click ConfirmationView/okButton", "wait 3");
			Assert.True(Stock(p, "resource_gem") < 40f);
			Assert.NotNull(p.Find("Game/campView/container/build_campfire"));
		}
	}

	[Fact]
	public void RushFinishesARunningBuild()
	{
		using (GameProcess p = Boot(data))
		{
			for (int i = 0; i < 3; i++)
				Throw(p, 0, -300);
			p.Run("click Game/buildView/handleView/rushButton/content", "wait 1");
			Assert.Equal(10f, (float)Obj(p, "build_campfire").Amount.Current);
			// Under five minutes a rush is free.
			Assert.Equal(50f, Stock(p, "resource_gem"));
		}
	}

	[Fact]
	public void MissingResourcesArePaidWithGemsAGemShortfallGoesToTheStoreWhichDeclinesAndAPaidChoiceIsRetried()
	{
		using (GameProcess p = Boot(data))
		{
			Obj(p, "resource_wood").Amount.RawCurrent = 0f;
			Throw(p, 0, -300);
			Assert.True(Open(p, "MissingView"));
			p.Run("click MissingView/buttonImage", "wait 1");
			Assert.Equal(10f, Stock(p, "resource_wood"));
			Assert.Equal(48f, Stock(p, "resource_gem"));
			Assert.False(Open(p, "MissingView"));

			Obj(p, "resource_wood").Amount.RawCurrent = 0f;
			Obj(p, "resource_gem").Amount.RawCurrent = 0f;
			Throw(p, 0, -300);
			Assert.True(Open(p, "MissingView"));
			p.Run("click MissingView/buttonImage", "wait 1");
			Assert.Equal(0f, Stock(p, "resource_wood"));
			Assert.Equal(0f, Stock(p, "resource_gem"));
			Assert.Equal(3, (int)People(p).Total);

			// The ridge story's first choice costs 5 food: the gems buy it and the choice is read again.
			Obj(p, "resource_gem").Amount.RawCurrent = 50f;
			for (int i = 0; i < 3; i++)
				Throw(p, 0, 300);
			SkipHour(p);
			Obj(p, "resource_food").Amount.RawCurrent = 0f;
			Choose(p, true);
			Assert.True(Open(p, "MissingView"));
			p.Run("click MissingView/buttonImage", "wait 1");
			Assert.Equal(49f, Stock(p, "resource_gem"));
			Assert.Equal(0f, Stock(p, "resource_food"));
			Assert.Equal(10f, Stock(p, "resource_wood"));
		}
	}

	[Fact]
	public void AnExhaustedSurvivorRehabilitatesTheAdHealsThemAndARushNeedsGems()
	{
		using (GameProcess p = Boot(data))
		{
			dynamic person = People(p).CurrentModel;
			p.Run("call Game/peopleView PeopleView.Kill", "wait 1");
			Assert.Equal(2, (int)People(p).Total);
			Assert.Equal("Active", Obj(p, person.Id + "_rehab").Assignment.State.ToString());
			p.Run("click Game/peopleView/openRehabButton", "wait 5", "click Game/rehabView/watchAdButton", "wait 2");
			Assert.Equal(3, (int)People(p).Total);
			Assert.True((float)person.Energy.Current > 0f);

			// A second death rests longer than the ad heals; with no gems the rush opens the missing view.
			p.Run("call Game/peopleView PeopleView.Kill", "wait 1");
			Obj(p, "resource_gem").Amount.RawCurrent = 0f;
			p.Run("click Game/rehabView/rushButton/content", "wait 1");
			Assert.True(Open(p, "MissingView"));
			Assert.Equal(2, (int)People(p).Total);
			p.Run("click Game/rehabView/closeButton");
		}
	}

	[Fact]
	public void LaborWhileAwayIsShownOnReturnAndGainedOnClose()
	{
		using (GameProcess p = Boot(data))
		{
			Throw(p, 300, 0);
			float wood = Stock(p, "resource_wood");
			p.Run("pause", "set TimeSkip/slider 1", "call TimeSkip TimeSkip.SkipHour", "resume", "wait 2");
			Assert.True(Open(p, "LaborTrackerView"));
			// The hour away is paid once, through the tracker: the running game's tick pays none of it.
			Assert.Equal(wood, Stock(p, "resource_wood"), 2);
			p.Run("click LaborTrackerView/okButton", "wait 2");
			Assert.False(Open(p, "LaborTrackerView"));
			// One worker with FORAGE 5 and the base factor 1: 6 wood an hour.
			Assert.Equal(wood + 6f, Stock(p, "resource_wood"), 1);
		}
	}

	[Fact]
	public void BackAndTheShadeCloseTheDialogAndBackOnTheGameQuits()
	{
		using (GameProcess p = Boot(data))
		{
			Obj(p, "resource_wood").Amount.RawCurrent = 0f;
			Throw(p, 0, -300);
			p.Run("key Escape", "wait 1");
			Assert.False(Open(p, "MissingView"));
			Throw(p, 0, -300);
			p.Run("click Game/dialogCanvas/shade", "wait 1");
			Assert.False(Open(p, "MissingView"));
			// Back closes what the throw opened, then quits the game.
			for (int i = 0; i < 3 && !(bool)p.Get("Stubs", "UnityEngine.Engine", "QuitRequested"); i++)
				p.Run("key Escape", "wait 1");
			Assert.True((bool)p.Get("Stubs", "UnityEngine.Engine", "QuitRequested"));
		}
	}

	[Fact]
	public void ABuiltCampfireAndABusyLocationRefuseTheSurvivor()
	{
		using (GameProcess p = Boot(data))
		{
			string campfire = Item(p, "Game/buildView/buildingsCategory/content", "DriftwoodIsland.BuildView", "build_campfire");
			p.Run("click " + campfire + "/buyNow", "click " + campfire);
			Throw(p, 0, -300);
			Assert.Equal(3, (int)People(p).Total);

			Throw(p, 300, 0);
			Throw(p, 0, 300);
			Throw(p, 0, 300);
			Assert.Equal("Active", Obj(p, "explore_ridge").Assignment.State.ToString());
			// Back from the station, the worker cannot join the running exploration.
			p.Run("click " + Item(p, "Game/laborView/containerTransform", "DriftwoodIsland.LaborView", "labor_wood_1") + "/statsContainer/PersonSlotStatView001/button", "wait 1");
			Throw(p, 0, 300);
			Assert.Equal(1, (int)People(p).Total);
			Assert.Equal(2, (int)Obj(p, "explore_ridge").Assignment.People.Count);
		}
	}
}

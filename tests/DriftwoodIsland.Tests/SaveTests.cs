/*
 * Runs the game in fresh GameProcess starts that share one temporary data folder per test, so what
 * one start saves is what the next start finds. Each using block is one start, and its Dispose
 * quits, which saves, and then unloads. Between starts the tests read, write or damage the
 * autosave files and the cloud user data JSON to decide what the next start loads. Game state is
 * read through statics that are resolved in each start's own load context, and the dev tools are
 * driven with the player's typed commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Xunit;

// Saving (local and cloud), recovering from the cloud, the background services and the debug tools, from the start.
public class SaveTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so every test gets its own folder, and all the
	/// starts within one test share it.
	/// </summary>
	readonly string data = Path.Combine(Path.GetTempPath(), "driftwood-save-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		// The delete is recursive, so autosaves, the cache, user data and copied resources all go
		// with the folder.
		Directory.Delete(data, true);
	}

	string Autosave { get { return Path.Combine(data, "island", "autosave"); } }
	/// <summary>
	/// A flat JSON object of key to string. Values such as "info" are JSON text themselves, which
	/// is why the tests check them with Contains.
	/// </summary>
	string UserDataFile { get { return Path.Combine(data, "playfab", "user_data.json"); } }

	Dictionary<string, string> UserData()
	{
		// Read again on every call, so it shows the latest cloud save. It throws if nothing has
		// written the file yet.
		return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(UserDataFile));
	}

	void WriteUserData(Dictionary<string, string> d)
	{
		// Creating the folder lets a test seed cloud data before the first start.
		Directory.CreateDirectory(Path.GetDirectoryName(UserDataFile));
		File.WriteAllText(UserDataFile, JsonSerializer.Serialize(d));
	}

	static object Static(GameProcess p, string type, string member)
	{
		// Goes through GameProcess.Get, which tries a static property, then a field, then a method
		// with no arguments.
		return p.Get("DriftwoodIsland", type, member);
	}

	static bool IsNewGame(GameProcess p)
	{
		return (bool)Static(p, "DriftwoodIsland.Data.Collection", "IsNewGame");
	}

	static dynamic Obj(GameProcess p, string id)
	{
		dynamic gameData = Static(p, "DriftwoodIsland.Data.Collection", "GameData");
		return gameData.Objects[id];
	}

	static float Wood(GameProcess p)
	{
		return (float)Obj(p, "resource_wood").Amount.RawCurrent;
	}

	/// <summary>Game.SaveAsync, then frames until its task (on a worker thread) is done.</summary>
	static void SaveAsync(GameProcess p)
	{
		p.Run("call Game Game.SaveAsync");
		// Polls for at most 100 waits of 0.1 s, which is 10 seconds of game time. A save still
		// running after that is not reported here, so the next assertions have to catch it.
		for (int i = 0; i < 100 && (bool)Static(p, "DriftwoodIsland.Game", "IsSaving"); i++)
			p.Run("wait 0.1");
	}

	static bool Quit(GameProcess p)
	{
		return (bool)p.Get("Stubs", "UnityEngine.Engine", "QuitRequested");
	}

	static int Birds(GameProcess p)
	{
		// Birds are counted by the "bird_" prefix of their ids in GameData.Objects, not by a
		// group.
		dynamic gameData = Static(p, "DriftwoodIsland.Data.Collection", "GameData");
		int n = 0;
		foreach (string id in gameData.Objects.Keys)
			if (id.StartsWith("bird_"))
				n++;
		return n;
	}

	static dynamic Component(GameProcess p, string path, string assembly, string type)
	{
		// The type is resolved in the game's load context. A Type from the test's own context
		// would never match the component's type.
		return p.Find(path).GetComponent(p.LoadFromAssemblyName(new AssemblyName(assembly)).GetType(type, true));
	}

	[Fact]
	public void SendingABatchSavesAndTheNextStartLoadsTheNewestGoodSaveOrTheCheckpoint()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			p.Run("click Game/tutorialView/skipButton", "call ResourceTester ResourceTester.FillAll", "wait 1");
			Assert.False(Directory.Exists(Autosave));
			// The whole stack thrown up: the batch starts and the save task writes the first save.
			dynamic people = Component(p, "Game/peopleView", "DriftwoodIsland", "DriftwoodIsland.PeopleView");
			// Each drag reads CurrentView again, because throwing a card up brings the next one to
			// the top.
			for (int i = 0; i < 3; i++)
				p.Run("drag Game/peopleView/containerTransform/" + people.CurrentView.gameObject.name + " 0 300", "wait 1");
			p.Run("wait 2");
			// No save exists before the batch starts (checked above), so this file comes from the
			// batch's save task alone.
			Assert.Equal(new[] { "sg_0.pb" }, Directory.GetFiles(Autosave).Select(Path.GetFileName));
		}

		using (GameProcess p = GameProcess.Boot(data))
		{
			Assert.False(IsNewGame(p));
			Assert.Equal("Active", Obj(p, "explore_ridge").Assignment.State.ToString());
			// The loaded stack is empty, so the first tick sends again and saves (sg_2; the quit wrote sg_1). A pause
			// saves at once and schedules a notification for each running task; KeepMax 5: the oldest goes while five
			// are there; the save loaded at the start is copied to the checkpoint.
			for (int i = 0; i < 4; i++)
				p.Get("Stubs", "UnityEngine.Engine", "Pause", true);
			Assert.NotEmpty((System.Collections.IList)p.Get("Stubs", "DeviceNotifications.LocalNotificationCenter", "Scheduled"));
			// OrderBy is needed because Directory.GetFiles does not promise any order.
			Assert.Equal(new[] { "sg_3.pb", "sg_4.pb", "sg_5.pb", "sg_6.pb" }, Directory.GetFiles(Autosave).Select(Path.GetFileName).OrderBy(n => n));
			Assert.True(File.Exists(Path.Combine(data, "island", "last", "checkpoint.pb")));
			// Emptying after the saves leaves the quit's save with no wood. That is how a load
			// from an older save (240 wood) is told apart below.
			p.Run("call ResourceTester ResourceTester.EmptyAll");
		}

		// The newest save damaged: the one before it loads; all damaged: the checkpoint.
		File.WriteAllText(Path.Combine(Autosave, "sg_7.pb"), "damaged");
		// sg_7 is the next number after sg_6, so the damaged file is the newest, and the good save
		// before it must supply the 240 wood.
		using (GameProcess p = GameProcess.Boot(data))
			Assert.Equal(240f, Wood(p));
		// Every autosave is damaged here, including any written by the previous quit.
		foreach (string f in Directory.GetFiles(Autosave))
			File.WriteAllText(f, "damaged");
		using (GameProcess p = GameProcess.Boot(data))
		{
			// A new game would mean no save was found. Here the checkpoint, copied from the save
			// loaded by the second start, brings back the 240 wood.
			Assert.False(IsNewGame(p));
			Assert.Equal(240f, Wood(p));
		}
	}

	[Fact]
	public void CloudSaveTakesOneSaveEveryThirtyMinutes()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			// Two saves in a row make one slot. The first slot is 1, and "current" and "used" both
			// become 1.
			SaveAsync(p);
			SaveAsync(p);
			Assert.Equal(new[] { "info", "saveGame1" }, UserData().Keys.OrderBy(k => k));
			Assert.Contains("\"current\":\"1\",\"used\":\"1\"", UserData()["info"]);
			// 1800 seconds is the thirty minutes. After that, the next save takes slot 2.
			p.Run("wait 1800");
			SaveAsync(p);
			Assert.Contains("\"current\":\"2\",\"used\":\"2\"", UserData()["info"]);
			Assert.True(UserData().ContainsKey("saveGame2"));
		}
	}

	[Fact]
	public void CloudSaveOverTheSizeLimitIsSkippedAndTheNextSaveTakesItsSlot()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			SaveAsync(p);
			// 10000 GUIDs of 32 hex characters each make 320,000 characters, stored as garden data
			// so the save goes over the cloud size limit.
			string noise = string.Concat(Enumerable.Range(0, 10000).Select(i => Guid.NewGuid().ToString("N")));
			p.Get("DriftwoodIsland", "DriftwoodIsland.Data.Collection", "SaveGardenData", "big", noise);
			p.Run("wait 1800");
			SaveAsync(p);
			Assert.Equal(new[] { "info", "saveGame1" }, UserData().Keys.OrderBy(k => k));
			// Once the data is small again, the very next save takes slot 2 without another thirty
			// minutes, so the skipped save did not use up the slot that was due.
			p.Get("DriftwoodIsland", "DriftwoodIsland.Data.Collection", "SaveGardenData", "big", "small");
			SaveAsync(p);
			Assert.Contains("\"current\":\"2\",\"used\":\"2\"", UserData()["info"]);
			Assert.True(UserData().ContainsKey("saveGame2"));
		}
	}

	[Fact]
	public void CloudSlotsWrapAtFiveAndDropOldSlotsAndTheRecoverRecord()
	{
		// Seeds the cloud data: the current slot is 4, used is 7, and there are slots 5 and 6
		// beyond the five in use plus a recover record.
		WriteUserData(new Dictionary<string, string>
		{
			{ "info", "{\"current\":\"4\",\"used\":\"7\",\"force\":\"False\",\"increment\":\"0\"}" },
			{ "saveGame5", "old" }, { "saveGame6", "old" }, { "recover", "old" },
		});
		using (GameProcess p = GameProcess.Boot(data))
		{
			p.Run("wait 1");
			SaveAsync(p);
		}
		// After slot 4 the next slot is 0. Used comes out as 5, and saveGame5, saveGame6 and
		// recover are gone.
		Assert.Equal(new[] { "info", "saveGame0" }, UserData().Keys.OrderBy(k => k));
		Assert.Contains("\"current\":\"0\",\"used\":\"5\"", UserData()["info"]);
	}

	[Fact]
	public void RecoverButtonLoadsTheCloudSaveIntoANewGame()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			// The saved game has its whole stack out exploring.
			p.Run("click Game/tutorialView/skipButton", "call ResourceTester ResourceTester.FillAll", "wait 1");
			for (int i = 0; i < 3; i++)
				p.Run("drag Game/peopleView/containerTransform/" + Component(p, "Game/peopleView", "DriftwoodIsland", "DriftwoodIsland.PeopleView").CurrentView.gameObject.name + " 0 300", "wait 1");
			SaveAsync(p);
		}
		// Only the local island folder goes (autosaves and checkpoint). The cloud user data stays,
		// so the next start is a new game that has something to recover.
		Directory.Delete(Path.Combine(data, "island"), true);

		using (GameProcess p = GameProcess.Boot(data))
		{
			p.Run("wait 1");
			Assert.True(IsNewGame(p));
			Assert.True(p.Find("RecoveryView").activeSelf);
			Assert.NotEqual(240f, Wood(p));
			p.Run("click RecoveryView/recoverButton", "wait 2");
			Assert.Equal(240f, Wood(p));
			Assert.False(IsNewGame(p));
			// The cloud save had the whole stack out exploring, so the recovered game shows no
			// cards.
			Assert.Equal(0, Component(p, "Game/peopleView", "DriftwoodIsland", "DriftwoodIsland.PeopleView").Total);
			Assert.False(p.Find("RecoveryView").activeSelf);
			Assert.True(UserData().ContainsKey("saveGame2"));
		}
	}

	[Fact]
	public void RecoverFromAnEmptySlotLoadsNothingAndCloudSavesGoOn()
	{
		// The info points at slot 1, but no saveGame1 key exists.
		WriteUserData(new Dictionary<string, string> { { "info", "{\"current\":\"1\",\"used\":\"1\",\"force\":\"False\",\"increment\":\"0\"}" } });
		using (GameProcess p = GameProcess.Boot(data))
		{
			p.Run("wait 1", "click RecoveryView/recoverButton", "wait 2");
			// Recovering from the missing slot leaves the game new, and cloud saving still moves
			// on to slot 2.
			Assert.True(IsNewGame(p));
			SaveAsync(p);
			Assert.True(UserData().ContainsKey("saveGame2"));
		}
	}

	[Fact]
	public void StartedGameIsNotOfferedRecoveryButTheServerCanForceIt()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			p.Run("call ResourceTester ResourceTester.FillAll");
			// The cloud slot holds 240 wood. The emptied state then reaches only the local save
			// written at quit.
			SaveAsync(p);
			p.Run("call ResourceTester ResourceTester.EmptyAll");
		}

		using (GameProcess p = GameProcess.Boot(data))
		{
			p.Run("wait 1");
			Assert.False(p.Find("RecoveryView").activeSelf);
			// The local save wins and no recovery is offered, so the wood stays at 0.
			Assert.Equal(0f, Wood(p));
		}

		Dictionary<string, string> d = UserData();
		d["recover"] = d["saveGame1"];
		// Replace changes every "False" in the info text, which sets "force" to True.
		d["info"] = d["info"].Replace("False", "True");
		WriteUserData(d);
		using (GameProcess p = GameProcess.Boot(data))
		{
			p.Run("wait 2");
			Assert.False(p.Find("RecoveryView").activeSelf);
			// A forced recovery loads the "recover" record without showing the view, then removes
			// the record.
			Assert.Equal(240f, Wood(p));
			Assert.False(UserData().ContainsKey("recover"));
		}
	}

	[Fact]
	public void BackgroundServicesSetTheClockAndSettingsAndTheABCheckFailsCleanly()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			// The server's time when the network is there (PlayFab's GetTime), else the machine's.
			Assert.True((bool)Static(p, "DriftwoodIsland.Data.Hourglass", "IsChecked"));
			// Enforcement follows whether the time could be checked.
			Assert.Equal(Static(p, "DriftwoodIsland.Data.Hourglass", "CanCheck"), Static(p, "DriftwoodIsland.Data.Hourglass", "IsEnforced"));
			Assert.Equal("50", p.Get("DriftwoodIsland", "GlobalSettings", "GetString", "CARD_PACK_COST", null));
			// Eleven seconds gives the background checks time to run. A failing check has to print
			// no exception.
			string output = p.Run("wait 11");
			Assert.DoesNotContain("Exception", output);
		}
		// The key is in the player prefs file after the quit.
		Assert.Contains("last_ab_update_check_", File.ReadAllText(Path.Combine(data, "playerprefs.json")));
	}

	/// <summary>A copy of the resources whose data.xml has the given tag, as a build for that tag ships it.</summary>
	string ResourcesWithTag(string tag)
	{
		// The resources are copied into the test's folder so data.xml can be edited without
		// touching the build output. File.Copy throws on an existing file, so this runs once per
		// test.
		string resources = Path.Combine(data, "Resources");
		foreach (string f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources"), "*", SearchOption.AllDirectories))
		{
			string copy = Path.Combine(resources, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "Resources"), f));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(f, copy);
		}
		string xml = Path.Combine(resources, "cookbook", "data.xml");
		// The tag is added by replacing the exact opening element. If that text differs, nothing
		// changes and the start runs untagged.
		File.WriteAllText(xml, File.ReadAllText(xml).Replace("<content version=\"1\" revision=\"1\">", "<content version=\"1\" revision=\"1\" tag=\"" + tag + "\">"));
		return resources;
	}

	void StartOn(GameProcess p, string resources)
	{
		// The resources path has to be set before the start. Get only reads, so the property is
		// set through reflection on the Stubs type in this load context. Unlike Boot, nothing here
		// asserts that the game became ready.
		p.LoadFromAssemblyName(new AssemblyName("Stubs")).GetType("UnityEngine.Engine").GetProperty("ResourcesPath").SetValue(null, resources);
		p.Get("Player", "Scenes", "Start", data);
		for (int i = 0; i < 60 && !p.IsReady; i++)
			p.Get("Stubs", "UnityEngine.Engine", "Run", 1f);
	}

	[Fact]
	public void AStartWithATaggedCookbookAppliesTheAddendumOfItsTag()
	{
		// A build whose data.xml has the tag "a": addendum/a (version 1, revision 2) sets the rush type and makes the
		// palms' discovery 50 (40 in data.xml). The second start takes the cached cookbook.
		string resources = ResourcesWithTag("a");
		// Both starts share the data folder, so the second one finds the cookbook cached by the
		// first.
		for (int start = 0; start < 2; start++)
			using (GameProcess p = new GameProcess())
			{
				StartOn(p, resources);
				dynamic cookbook = Static(p, "DriftwoodIsland.Data.Collection", "CookBook");
				Assert.Equal("a 1 2 Full", cookbook.Tag + " " + cookbook.Version + " " + cookbook.Revision + " " + cookbook.VersionOverride.RushType);
				Assert.Equal(50f, (float)Obj(p, "explore_palms").Discover.Amount.Max);
			}
		Assert.True(File.Exists(Path.Combine(data, "cache", "ab_a.bytes")));
	}

	[Fact]
	public void AStartWithATagThatHasNoAddendumYetLoadsTheGame()
	{
		// A build whose data.xml has the tag "b": no addendum/b is bundled and none was downloaded yet.
		string resources = ResourcesWithTag("b");
		using (GameProcess p = new GameProcess())
		{
			StartOn(p, resources);
			Assert.True(p.IsReady);
			Assert.Equal("b", ((dynamic)Static(p, "DriftwoodIsland.Data.Collection", "CookBook")).Tag);
		}
	}

	[Fact]
	public void SandboxActions()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			Assert.True((bool)Obj(p, "resource_stone").Lock.State);
			p.Run("call Sandbox Sandbox.Unlock resource_stone");
			Assert.False((bool)Obj(p, "resource_stone").Lock.State);

			float max = (float)Obj(p, "resource_wood").Amount.Max;
			p.Run("call Sandbox Sandbox.GodMode");
			// God mode raises the wood's maximum by 100.
			Assert.Equal(max + 100, (float)Obj(p, "resource_wood").Amount.Max);

			p.Run("call Sandbox Sandbox.UseGarden", "call Sandbox Sandbox.UseParts", "call Sandbox Sandbox.UseBottle",
				"call Sandbox Sandbox.UseSteamEngine", "call Sandbox Sandbox.UseNewBuyerPack");
			dynamic world = ((dynamic)Static(p, "DriftwoodIsland.Data.Collection", "GameData")).World;
			Assert.True(world.UseGarden && world.UseParts && world.UseBottle && world.UseSteamEngine && world.UseNewBuyerPack);

			int birds = Birds(p);
			p.Run("call Sandbox Sandbox.GenerateBird FORAGE RARITY_COMMON");
			Assert.Equal(birds + 1, Birds(p));

			Assert.Contains("story_start {\"story_id\":\"story_winter_garden\"}", p.Run("call Sandbox Sandbox.CreateStory"));

			// A pack of birds and essence: each card adds a bird or essence.
			float essence = (float)Obj(p, "resource_essence").Amount.RawCurrent;
			p.Run("call Sandbox Sandbox.CreateBooster", "click Sandbox/openBoosterButton");
			// Opening the booster has to add at least one bird beyond the generated one, or some
			// essence.
			Assert.True(Birds(p) > birds + 1 || (float)Obj(p, "resource_essence").Amount.RawCurrent > essence);
		}
	}

	[Fact]
	public void TestHarnesses()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			// The settings view hides the dev panels until the dev tools show them.
			Assert.False(p.Find("StoryTester").activeSelf);
			p.Run("call Sandbox Sandbox.DevTools");
			Assert.True(p.Find("TimeSkip").activeSelf && p.Find("StoryTester").activeSelf);
			p.Run("call ResourceTester ResourceTester.EmptyAll");
			Assert.Equal(0f, Wood(p));
			p.Run("call ResourceTester ResourceTester.Fill resource_wood");
			// Filling puts the wood at 240, the same value the save tests use to recognise a
			// filled game.
			Assert.Equal(240f, Wood(p));
			Assert.Contains("location_search", p.Run("call TestManager TestManager.GenerateRandomSearch"));
			// A new location is discovered before it is searched: the rushed run is the first survivor's share of the
			// ridge's discovery, which brings it from 10 to half of 30 and starts the ridge's story.
			Obj(p, "explore_ridge").Discover.Amount.RawCurrent = 10f;
			string output = p.Run("set StoryTester/locationInputField explore_ridge", "click StoryTester/startButton", "wait 2");
			Assert.Equal(15f, (float)Obj(p, "explore_ridge").Discover.Amount.Current);
			Assert.Contains("story_start {\"story_id\":\"story_ridge_intro\"}", output);
		}
	}

	[Fact]
	public void TimeAndSaveDevPanels()
	{
		using (GameProcess p = GameProcess.Boot(data))
		{
			p.Run("call PilotSounds PilotSounds.PlayOcean");
			Assert.True(Component(p, "PilotSounds/oceanSource", "Stubs", "UnityEngine.AudioSource").isPlaying);

			p.Run("set TimeSkip/slider 0.5", "call TimeSkip TimeSkip.SkipDay", "call TimeSkip TimeSkip.SkipHour");
			// The slider scales each skip: a day at 0.5 is 12 hours, an hour at 0.5 is 30 minutes,
			// so the offset is 12:30.
			Assert.Equal(new TimeSpan(12, 30, 0), (TimeSpan)Static(p, "DriftwoodIsland.Data.Hourglass", "Offset"));

			p.Run("call SaveGameManager SaveGameManager.Show", "click SaveGameManager/updateXMLButton", "wait 2");
			Assert.True(p.Find("SaveGameManager").activeSelf);
			// After the XML update the button stays disabled.
			Assert.False(Component(p, "SaveGameManager/updateXMLButton", "Stubs", "UnityEngine.UI.Button").interactable);

			Assert.Contains("event death", p.Run("call Game/peopleView PeopleView.Kill"));

			// Back closes the open dialogs one by one (the start shows PermissionsView); with none open it quits, which saves.
			for (int i = 0; i < 5 && !Quit(p); i++)
				p.Run("call Game Game.TestNavigation", "wait 1");
			Assert.True(Quit(p));
			// The quit wrote an autosave.
			Assert.NotEmpty(Directory.GetFiles(Autosave));
		}
	}
}

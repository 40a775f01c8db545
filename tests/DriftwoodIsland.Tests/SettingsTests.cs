/*
 * Drives the booted game through scripted clicks, waits and tree dumps to check the settings
 * dialog, language choice and loading, the translation update check, the link buttons, social
 * sign-ins and the friends island. Each test boots a GameProcess on its own temporary data
 * directory through Start, which also ends a showing tutorial. Tests that boot more than once rely
 * on that directory keeping saves and stored preferences between processes, and Dispose deletes
 * it. Static and Get read game and Stubs state by reflection, and WaitFor polls frames for work
 * that finishes in the background.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

// Settings, language and social sign-ins: the settings dialog, its sign-in buttons and the language dialog
// that the game scene holds, driven by the player's commands.
public class SettingsTests : IDisposable
{
	/// <summary>
	/// Scene paths for the click and tree commands; Languages ends in a slash so an item name such
	/// as LanguageItem004 is appended directly, and Gems is the gem count text whose quoted value
	/// the tests compare.
	/// </summary>
	const string Settings = "SettingsButton/settingsView";
	const string Languages = "LanguageView/scrollRect/m_Content/";
	const string Gems = "Game/resourcesView/containerTransform/GemResourceView001/statText";

	/// <summary>
	/// xUnit builds a new instance per test, so each test gets a fresh directory, while boots
	/// within one test share it.
	/// </summary>
	readonly string data = Path.Combine(Path.GetTempPath(), "driftwood-settings-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		// Directory.Delete throws when the directory is missing, so every test must have created
		// it, through a boot or directly.
		Directory.Delete(data, true);
	}

	/// <summary>
	/// Boots to ready. A new game's tutorial (where the scene has one) keeps settings closed and sends survivors only
	/// where it points, so its skip button ends it first.
	/// </summary>
	static GameProcess Start(string data)
	{
		GameProcess p = GameProcess.Boot(data);
		// Find returns null where the scene has no tutorial; the null check comes first so
		// activeInHierarchy is only read on a found object, and an inactive button is left alone.
		dynamic skip = p.Find("Game/tutorialView/skipButton");
		if (skip != null && skip.activeInHierarchy)
			p.Run("click Game/tutorialView/skipButton", "wait 1");
		return p;
	}

	/// <summary>A public static method of the game's or the stand-ins' types, picked by its argument types.</summary>
	static object Static(GameProcess p, string assembly, string type, string method, params object[] args)
	{
		// Passing true makes a wrong type name throw at once instead of returning null.
		Type t = p.LoadFromAssemblyName(new AssemblyName(assembly)).GetType(type, true);
		// Parameter types come from the arguments' runtime types, so GetInt("sound_toggle", 1)
		// picks the (string, int) overload; a null argument fails in GetType, and a method with no
		// match leaves GetMethod null so Invoke throws.
		return t.GetMethod(method, Array.ConvertAll(args, a => a.GetType())).Invoke(null, args);
	}

	static string Language(GameProcess p)
	{
		return (string)p.Get("DriftwoodIsland", "Localization", "currentCode");
	}

	/// <summary>Runs frames until the condition holds, giving a background request real time to answer.</summary>
	static void WaitFor(GameProcess p, Func<bool> done)
	{
		// At most 300 rounds, each 10 ms real time plus 0.1 s game time, so about 3 s real and 30
		// s game time; it returns without failing when the condition never holds, so callers
		// assert afterwards.
		for (int i = 0; i < 300 && !done(); i++)
		{
			Thread.Sleep(10);
			p.Run("wait 0.1");
		}
	}

	[Fact]
	public void SettingsOpenTogglesSoundAndShowsTheIds()
	{
		using (GameProcess p = Start(data))
		{
			// One click of the toggle turns sound off, so the stored value must differ from the
			// default of 1 passed to GetInt below.
			p.Run("click SettingsButton/button", "wait 1", "click " + Settings + "/soundToggle");
			Assert.True(p.Find(Settings).activeInHierarchy);
			Assert.Equal(0f, (float)p.Get("Stubs", "UnityEngine.AudioListener", "volume"));
			Assert.Equal(0, Static(p, "Stubs", "UnityEngine.PlayerPrefs", "GetInt", "sound_toggle", 1));
			string info = p.Run("click " + Settings + "/infoButton", "tree " + Settings + "/textInfo");
			Assert.Contains("local_player", info);
			// The ids text must hold the playfabId stored in preferences as well as the local
			// player id.
			Assert.Contains((string)Static(p, "Stubs", "UnityEngine.PlayerPrefs", "GetString", "playfabId"), info);
		}
		// The next start applies the stored setting.
		using (GameProcess p = Start(data))
			Assert.Equal(0f, (float)p.Get("Stubs", "UnityEngine.AudioListener", "volume"));
	}

	[Fact]
	public void LanguageChosenFromTheListIsLoadedAndKept()
	{
		using (GameProcess p = Start(data))
		{
			// The tree dump of the fourth list item is expected to show the French entry.
			string list = p.Run("click SettingsButton/button", "wait 1", "click " + Settings + "/languageButton", "wait 1", "tree " + Languages + "LanguageItem004");
			Assert.Contains("Français", list);
			p.Run("click " + Languages + "LanguageItem004", "wait 1");
			Assert.Equal("fr", Language(p));
			Assert.Equal("fr", Static(p, "Stubs", "UnityEngine.PlayerPrefs", "GetString", "language"));
			Assert.False(p.Find("LanguageView").activeInHierarchy);
		}
		using (GameProcess p = Start(data))
		{
			Assert.Equal("fr", Language(p));
			// After the switch the list is expected to offer English and no longer list French,
			// the current language.
			string list = p.Run("click SettingsButton/button", "wait 1", "click " + Settings + "/languageButton", "wait 1", "tree LanguageView");
			Assert.Contains("English", list);
			Assert.DoesNotContain("Français", list);
		}
	}

	[Fact]
	public void UnknownOrDeviceLanguageFallsBackToTheDefault()
	{
		using (GameProcess p = Start(data))
		{
			// Setting fr and then an unknown code must land on the default en, not keep fr.
			p.Run("call LanguageView LanguageView.SetLanguage fr", "call LanguageView LanguageView.SetLanguage ja");
			Assert.Equal("en", Language(p));
			// With fr active again, the first list item is expected to be English, and choosing it
			// is stored as well as applied.
			p.Run("call LanguageView LanguageView.SetLanguage fr", "click SettingsButton/button", "wait 1", "click " + Settings + "/languageButton",
				"wait 1", "click " + Languages + "LanguageItem001");
			Assert.Equal("en", Language(p));
			Assert.Equal("en", Static(p, "Stubs", "UnityEngine.PlayerPrefs", "GetString", "language"));
		}
	}

	/// <summary>A downloaded language file: protobuf LocalizationData (the English name 197 as given, the version) in CLZF2.</summary>
	static byte[] LanguageFile(GameProcess p, string english)
	{
		byte[] name = Encoding.UTF8.GetBytes(english);
		// The file carries the game's current version when there is one; a null version leaves
		// that entry out.
		string version = (string)p.Get("DriftwoodIsland", "Localization", "currentVersion");
		MemoryStream ms = new MemoryStream();
		ms.Write(new byte[] { 0x0A, (byte)(name.Length + 5), 0x08, 197, 1, 0x12, (byte)name.Length }, 0, 7);
		ms.Write(name, 0, name.Length);
		if (version != null)
		{
			ms.Write(new byte[] { 0x12, (byte)version.Length }, 0, 2);
			ms.Write(Encoding.UTF8.GetBytes(version), 0, version.Length);
		}
		// Compressed with the Stubs CLZF2 so the game reads it as it reads its downloaded files.
		return (byte[])Static(p, "Stubs", "CLZF2", "Compress", ms.ToArray());
	}

	[Fact]
	public void DownloadedLanguageFileComesBeforeTheBundledOne()
	{
		using (GameProcess p = Start(data))
		{
			string cache = (string)p.Get("Stubs", "UnityEngine.Application", "temporaryCachePath");
			// Downloads sit in the cache directory as lang_<code>.bytes, so these two files stand
			// for fr and de.
			File.WriteAllBytes(Path.Combine(cache, "lang_fr.bytes"), LanguageFile(p, "Downloaded"));
			File.WriteAllBytes(Path.Combine(cache, "lang_de.bytes"), new byte[] { 1, 2, 3 });

			p.Run("call LanguageView LanguageView.SetLanguage fr");
			// The same id written into the file returns its name, so the cached file wins over the
			// bundled one.
			Assert.Equal("Downloaded", Static(p, "DriftwoodIsland", "Localization", "Get", 197));

			// A broken download is deleted and the bundled file is loaded.
			p.Run("call LanguageView LanguageView.SetLanguage de");
			Assert.Equal("de", Language(p));
			Assert.Equal("English", Static(p, "DriftwoodIsland", "Localization", "Get", 197));
			Assert.False(File.Exists(Path.Combine(cache, "lang_de.bytes")));
		}
	}

	[Fact]
	public void TranslationUpdateCheckFailsCleanlyOffline()
	{
		using (GameProcess p = Start(data))
		{
			dynamic manager = p.Find("LocalizationManager").GetComponent(p.LoadFromAssemblyName(new AssemblyName("DriftwoodIsland")).GetType("LocalizationManager"));
			// GetField returns null if the private field is renamed, which then fails in GetValue.
			FieldInfo updating = ((object)manager).GetType().GetField("isUpdating", BindingFlags.Instance | BindingFlags.NonPublic);
			// Polling starts only after 11 s of game time, so a check that has not begun yet is
			// not taken for a finished one.
			p.Run("wait 11");
			WaitFor(p, () => !(bool)updating.GetValue(manager));
			Assert.False((bool)updating.GetValue(manager));
			// The check time is kept per language code; a nonzero value shows the attempt was
			// recorded even though it failed.
			Assert.NotEqual(0, Static(p, "Stubs", "UnityEngine.PlayerPrefs", "GetInt", "last_language_update_check_en", 0));
			Assert.Equal("en", Language(p));
			Assert.False(File.Exists(Path.Combine((string)p.Get("Stubs", "UnityEngine.Application", "temporaryCachePath"), "lang_en.bytes")));
		}
	}

	[Fact]
	public void HelpTermsPrivacyAndReportOpenTheirLinks()
	{
		using (GameProcess p = Start(data))
		{
			// All four clicks run in one batch, so the returned output collects the log lines of
			// each.
			string output = p.Run("click SettingsButton/button", "wait 1",
				"click " + Settings + "/helpButton", "click " + Settings + "/termsButton", "click " + Settings + "/privacyButton",
				"click " + Settings + "/reportButton");
			// Help and privacy open a window and are logged, while terms and report open URLs, so
			// OpenedUrls holds exactly two, in click order.
			Assert.Contains("[Kongregate] window support", output);
			Assert.Contains("[Kongregate] window privacy", output);
			dynamic urls = p.Get("Stubs", "UnityEngine.Engine", "OpenedUrls");
			Assert.Equal(2, (int)urls.Count);
			Assert.Contains("terms-of-use", (string)urls[0]);
			Assert.StartsWith("mailto:", (string)urls[1]);
			// %20 is the URL-encoded space in the mail body.
			Assert.Contains("PlayerId:%20local_player", (string)urls[1]);
		}
	}

	[Fact]
	public void FacebookConnectInviteAndDisconnect()
	{
		using (GameProcess p = Start(data))
		{
			dynamic game = p.Get("DriftwoodIsland", "DriftwoodIsland.Game", "Instance");
			dynamic social = p.Get("DriftwoodIsland", "SocialManager", "instance");
			// The id is kept before connecting, since connecting changes it and disconnecting must
			// restore it.
			string playfabId = game.PlayfabId;
			p.Run("click SettingsButton/button", "wait 1", "click " + Settings + "/FacebookButton/button", "wait 1");
			Assert.True(p.Find(Settings + "/FacebookButton/ButtonDisconnect").activeInHierarchy);
			Assert.Equal("local_player", (string)social.me.facebookId);
			Assert.Equal(playfabId + "_fb", (string)game.PlayfabId);

			// Once connected, the same button invites friends instead of connecting.
			Assert.Contains("FB invite friends", p.Run("click " + Settings + "/FacebookButton/button"));

			p.Run("click " + Settings + "/FacebookButton/ButtonDisconnect", "wait 1");
			Assert.False(p.Find(Settings + "/FacebookButton/ButtonDisconnect").activeInHierarchy);
			Assert.Equal(playfabId, (string)game.PlayfabId);
		}
	}

	[Fact]
	public void GooglePlayGameCenterAndKongregateButtons()
	{
		using (GameProcess p = Start(data))
		{
			// Opening settings raises the gems from 50 to 75, the sign-in reward that the next
			// test shows is granted once.
			Assert.Contains("\"50\"", p.Run("tree " + Gems));
			p.Run("click SettingsButton/button", "wait 1");
			Assert.Contains("\"75\"", p.Run("tree " + Gems));

			Assert.True(p.Find(Settings + "/GoogleplayButton/buttonUI").activeInHierarchy);
			// The first click hides the achievements button and the second logs a successful
			// login.
			p.Run("click " + Settings + "/GoogleplayButton/button");
			Assert.False(p.Find(Settings + "/GoogleplayButton/buttonUI").activeInHierarchy);
			Assert.Contains("GoogleplayConnection.OnLogin True", p.Run("click " + Settings + "/GoogleplayButton/button"));
			Assert.Contains("achievements UI", p.Run("click " + Settings + "/GoogleplayButton/buttonUI"));

			Assert.False(p.Find(Settings + "/GamecenterButton").activeInHierarchy);
			Assert.Contains("[Kongregate] window home", p.Run("click " + Settings + "/KongregateButton/button"));
		}
	}

	[Fact]
	public void KongregateRewardIsGrantedOnce()
	{
		using (GameProcess p = Start(data))
		{
			// Not logged in (the connection disabled): no reward yet, and its badge shows.
			p.Find("SocialManager").GetComponent(p.LoadFromAssemblyName(new AssemblyName("DriftwoodIsland")).GetType("KongregateConnection")).isEnabled = false;
			p.Run("click SettingsButton/button", "wait 1");
			Assert.Contains("\"50\"", p.Run("tree " + Gems));
			// activeSelf reads the badge's own flag, whatever its parents' state.
			Assert.True(p.Find(Settings + "/KongregateButton/reward").activeSelf);
		}
		// A new process starts with the connection enabled, so the reward comes now and the badge
		// hides.
		using (GameProcess p = Start(data))
		{
			p.Run("click SettingsButton/button", "wait 1");
			Assert.Contains("\"75\"", p.Run("tree " + Gems));
			Assert.False(p.Find(Settings + "/KongregateButton/reward").activeSelf);
		}
		// A third boot on the same data stays at 75, so the grant is kept in the save and not
		// repeated.
		using (GameProcess p = Start(data))
		{
			p.Run("click SettingsButton/button", "wait 1");
			Assert.Contains("\"75\"", p.Run("tree " + Gems));
		}
	}

	[Fact]
	public void FriendsIslandAppearsForAFriendAndIsExplored()
	{
		const string Spots = "Game/exploreView/containerTransform";
		// Two Facebook friends; the friends server holds the progress of the first.
		Directory.CreateDirectory(Path.Combine(data, "facebook"));
		// Each line is an id and a name; both friends are listed, but only friend_1 has progress
		// under friends/1.
		File.WriteAllLines(Path.Combine(data, "facebook", "friends.txt"), new[] { "friend_1 Ann", "friend_2 Bob" });
		Directory.CreateDirectory(Path.Combine(data, "friends", "1"));
		File.WriteAllLines(Path.Combine(data, "friends", "1", "friend_1.txt"), new[] { "explore_ridge", "explore_meadow" });
		using (GameProcess p = Start(data))
		{
			p.Run("click SettingsButton/button", "wait 1", "click " + Settings + "/FacebookButton/button", "wait 1");
			// Polled in real time because the friends list arrives from a background request.
			WaitFor(p, () => p.Find(Spots + "/FriendItemView001") != null);
			string spots = p.Run("wait 1", "tree " + Spots);
			Assert.Contains("FriendItemView001", spots);
			// Only the friend with stored progress gets an island.
			Assert.DoesNotContain("FriendItemView002", spots);

			// Explored as any spot: selected, a survivor dragged up.
			string handle = p.Run("click " + Spots + "/FriendItemView001/button", "wait 1", "tree Game/exploreView/handleView");
			Assert.Contains("\"0/300\"", handle);
			// Dragging a survivor 300 up sends it to the selected spot, as on any explore spot.
			p.Run("drag Game/peopleView/containerTransform/PersonView002 0 300", "wait 1");
			Assert.Contains("\"@x1\"", p.Run("tree " + Spots + "/FriendItemView001"));
		}
		// The island is kept in the save.
		using (GameProcess p = Start(data))
			Assert.Contains("FriendItemView001", p.Run("tree " + Spots));
	}
}

using System.Collections;
using UnityEngine;
using DriftwoodIsland;
using DriftwoodIsland.Data;

/// <summary>
/// The starter that the game scene holds: once the scene's singletons are awake it builds (or
/// loads the cached) cookbook, loads the newest save or creates a new game, and begins the game.
/// Load replaces the current game with one from elsewhere (a cloud save) as Game.NewGame does.
/// </summary>
public class DataLoader : MonoBehaviour
{
	public static DataLoader Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	IEnumerator Start()
	{
		yield return new WaitUntil(() => Game.Instance != null && Icons.instance != null && LaborManager.instance != null
			&& AchievementManager.instance != null && BillingManager.instance != null);

		LoadCookBook();

		GameData gameData = Collection.SaveLoad.LoadGame();
		Debug.Log(gameData == null ? "DataLoader: new game" : "DataLoader: loaded save");
		if (gameData == null)
		{
			Collection.Factory.CreateGameData();
		}
		else
		{
			Collection.Factory.AfterDeserialize(gameData);
			Collection.DoUpgrade = !Same(gameData.CookBookVersion, Collection.CookBook.Version, Collection.CookBook.Revision, Collection.CookBook.Tag);
			Collection.GameData = gameData;
		}
		Collection.IsGameDataLoaded = true;

		SocialManager.Init();
		Game.Instance.Begin();
	}

	/// <summary>
	/// The cached cookbook when its version matches the bundled XML's, else one built from the XML and cached. A built
	/// cookbook with a tag first takes the A/B addendum of that tag (bundled, or the newer one ABTestManager downloaded),
	/// before any game data, so the cache (which Game.NewGame reloads) keeps it.
	/// </summary>
	static void LoadCookBook()
	{
		string dataXml = Text("cookbook/data");
		CookBookVersion version = Collection.Factory.GetVersion(dataXml);
		if (Collection.SaveLoad.HasCookBook && Same(Collection.SaveLoad.LoadCookBookVersion(), version.Version, version.Revision, version.Tag))
		{
			Collection.CookBook = Collection.SaveLoad.LoadCookBook();
		}
		else
		{
			Collection.Factory.CreateCookBook(dataXml, Text("cookbook/map"), Text("cookbook/camp"));
			if (!string.IsNullOrEmpty(version.Tag))
			{
				Collection.Factory.ApplyAddendum(ABTestManager.LoadAddendum(version.Tag), Collection.CookBook);
			}
			Collection.SaveLoad.SaveCookBook(Collection.CookBook);
			Collection.SaveLoad.SaveCookBookVersion(version);
		}
		Collection.IsCookBookLoaded = true;
	}

	static string Text(string name)
	{
		TextAsset asset = Resources.Load<TextAsset>(name);
		return asset == null ? null : asset.text;
	}

	static bool Same(CookBookVersion a, int version, int revision, string tag)
	{
		return a != null && a.Version == version && a.Revision == revision && a.Tag == tag;
	}

	public void Load(GameData gameData)
	{
		Game.Instance.NewGame(gameData);
		Game.PeopleView.Refresh();
	}
}

using UnityEngine;
using DriftwoodIsland;
using DriftwoodIsland.Data;

/// <summary>
/// Loads a game from elsewhere (a cloud save) in place of the current one: the data replaces
/// the current game as Game.NewGame does.
/// </summary>
public class DataLoader : MonoBehaviour
{
	public static DataLoader Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	public void Load(GameData gameData)
	{
		Game.Instance.NewGame(gameData);
	}
}

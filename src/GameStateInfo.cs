/*
 * Carries game-state counters and the game-data string as strings for PlayFab, plus UnityEvent
 * types that hand them and the server time around. GameStateInfo writes its four counters and
 * flags as a JSON object of strings and reads them back; isLoaded is never written. GameDataInfo
 * passes its text through unchanged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

using PlayFab;
using PlayFab.ClientModels;

using UnityEngine.Events;

using DriftwoodIsland;
using DriftwoodIsland.Data;

public struct GameStateInfo
{
    public int current;
    public int used;
    public bool forceRecovery;
    public int increment;
    public bool isLoaded;

    public static string Serialize(GameStateInfo data)
    {
        // Every value goes in as a string, because Deserialize reads each one with "as string" and
        // parses it.
        var dict = new Dictionary<string, object>();
        dict.Add("current",data.current.ToString());
        dict.Add("used", data.used.ToString());
        dict.Add("force", data.forceRecovery.ToString());
        dict.Add("increment", data.increment.ToString());

        string json = null;
        try
        {
            json = MiniJSON.Json.Serialize(dict);
        }
        catch (Exception e)
        {
            Debug.LogError(e);
        }
        // Null if MiniJSON throws.
        return json;
    }

    public static GameStateInfo Deserialize(string json)
    {
        GameStateInfo ret = new GameStateInfo();

        Dictionary<string, object> root = null;
        try
        {
            root = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            return ret;
        }

        // Bad JSON, or JSON that is not an object, gives all zeros and false.
        if (root == null) return ret;

        object obj;
        root.TryGetValue("current", out obj);
        // A missing key leaves obj null, and TryParse of null writes 0 into the field.
        int.TryParse(obj as string, out ret.current);
        root.TryGetValue("used", out obj);
        int.TryParse(obj as string, out ret.used);
        root.TryGetValue("increment", out obj);
        int.TryParse(obj as string, out ret.increment);
        ret.forceRecovery = false;
        root.TryGetValue("force", out obj);
        // Reads "True" or "False" as bool.ToString wrote it.
        bool.TryParse(obj as string, out ret.forceRecovery);

        return ret;
    }
}
public struct GameDataInfo
{
    public string gameData;

    public static string Serialize(GameDataInfo data)
    {
       return data.gameData;
    }

    public static GameDataInfo Deserialize(string json)
    {
        GameDataInfo ret = new GameDataInfo();
        ret.gameData = json;
        return ret;
    }
}

public class PlayfabGameDataInfoEvent : UnityEvent<GameDataInfo> { }
public class PlayfabPlayerInfoEvent : UnityEvent<GameStateInfo> { }
public class PlayfabServerTimeEvent : UnityEvent<DateTime> { }

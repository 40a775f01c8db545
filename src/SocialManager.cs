/*
 * Holds the social connections, the friend list and the player's own ids; loads friend avatars
 * through a disk cache; and syncs explored locations with a remote API. The first instance to
 * start becomes the static singleton, survives scene loads and collects its connection components,
 * which are initialised once Init has been requested. SaveProgress posts the player's eligible
 * explore location ids under each known social id. LoadProgress fetches Facebook friends'
 * locations and copies them onto matching friends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using DriftwoodIsland;
using DG.Tweening;

public class SocialManager : MonoBehaviour
{
    #region VARIABLES

    /// <summary>
    /// Set only by the first Start. GetConnection returns null while it is unset, and GetCachedWWW
    /// starts its cache coroutine on it.
    /// </summary>
    public static SocialManager instance;

    [SerializeField]        private string                  apiUrl = "http://develop.studio.example/driftwoodisland/api.php";
    [HideInInspector]       public  List<FriendConnection>  friends = new List<FriendConnection>();
    [HideInInspector]       public  MyConnections           me = new MyConnections();

    private         List<BaseConnection>    connections = new List<BaseConnection>();
    [HideInInspector]       public  SocialEvent     onFriendsUpdate = new SocialEvent();
    [HideInInspector]       public  SocialEvent     onImageLoad = new SocialEvent();
    [SerializeField]        private Sprite          defaultSprite;

    /// <summary>
    /// Static so that an Init call made before any instance starts is remembered and honoured by
    /// Start.
    /// </summary>
    private static bool                                     initRequest = false;
    /// <summary>
    /// Holds the friends with an avatar load in flight; each value is the coroutine handle, which
    /// stays null until StartCoroutine returns.
    /// </summary>
    private Dictionary<FriendConnection, Coroutine>         activeConnections = new Dictionary<FriendConnection, Coroutine>();

    /// <summary>
    /// Non-null while a save or load coroutine runs, and cleared on each exit of that coroutine;
    /// until then a new request of the same kind is ignored.
    /// </summary>
    private IEnumerator     coSave;
    private IEnumerator     coLoad;

    #endregion VARIABLES
    #region METHODS

    public void LoadImage(FriendConnection friendConnection)
    {
        if (!activeConnections.ContainsKey(friendConnection))
        {
            activeConnections.Add(friendConnection, null);
            Coroutine handle = StartCoroutine(LoadImageCoroutine(friendConnection));
            // The coroutine may finish inside StartCoroutine, since an empty image url removes the
            // entry before the first yield. For that reason the handle is stored only if the entry
            // still exists.
            if (activeConnections.ContainsKey(friendConnection))
            {
                activeConnections[friendConnection] = handle;
            }
        }
    }

    private IEnumerator LoadImageCoroutine(FriendConnection friendConnection)
    {
        WWW www = null;

        // The old image is cleared first, so on an empty url or a failed download the listeners
        // see a null image.
        friendConnection.image = null;

        if (string.IsNullOrEmpty(friendConnection.imageUrl))
        {
            onImageLoad.Invoke(friendConnection);
            activeConnections.Remove(friendConnection);
            yield break;
        }

        www = GetCachedWWW(friendConnection.imageUrl, friendConnection.connectionId);

        if (www != null)
        {
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                // The 32x32 size is only a starting size; LoadImageIntoTexture resizes the texture
                // to match the downloaded image.
                friendConnection.image = new Texture2D(32, 32);
                www.LoadImageIntoTexture(friendConnection.image);
            }
        }

        activeConnections.Remove(friendConnection);
        onImageLoad.Invoke(friendConnection);
    }

    /// <summary>
    /// Returns a WWW that reads the copy cached at temporaryCachePath/id when that file is at most
    /// 300 hours old, and reads the url otherwise. DoLoad then writes fresh downloads to that file,
    /// or deletes a cached file that fails to load. For example, a 10-hour-old file is read from
    /// disk, while a 400-hour-old one is refetched and overwritten.
    /// </summary>
    public WWW GetCachedWWW(string url, string id)
    {
        var filePath = Path.Combine(Application.temporaryCachePath, id);

        var newResource = false;
        var www = default(WWW);

        try
        {
            var needNewCache = true;

            if (File.Exists(filePath))
            {
                var dt1 = File.GetLastWriteTimeUtc(filePath);
                var dt2 = DateTime.UtcNow;
                var diff = dt2.Subtract(dt1).TotalHours;

                if (diff > 300)
                {
                    needNewCache = false;
                }
            }

            if (needNewCache && File.Exists(filePath))
            {
                var fileUrl = "file://" + filePath;
                www = new WWW(fileUrl);
            }
            else
            {
                newResource = true;
                www = new WWW(url);
            }
        }
        catch (Exception ex)
        {
            Fabric.Crashlytics.Crashlytics.RecordCustomException("error loading fb images from cache", ex.Message, ex.StackTrace);
            newResource = true;
            www = new WWW(url);
        }

        instance.StartCoroutine(DoLoad(www, filePath, newResource));
        return www;
    }

    private IEnumerator DoLoad(WWW www, string filePath, bool web)
    {
        yield return www;

        if (string.IsNullOrEmpty(www.error))
        {
            if (web)
            {
                try
                {
                    // Empty responses are not written, so a zero-byte download never replaces the
                    // cached file.
                    if (www.bytesDownloaded > 0)
                    {
                        File.WriteAllBytes(filePath, www.bytes);
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }
        else
        {
            //Only delete file from disk if the cached resource failed
            if (!web)
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        }
    }

    private void Start()
    {
        // A later instance returns here without becoming the singleton or initialising its
        // connections.
        if (instance != null)
        {
            return;
        }

        instance = this;

        DontDestroyOnLoad(gameObject);

        connections.Clear();
        // Only BaseConnection components on this same game object are collected.
        GetComponents<BaseConnection>(connections);

        InitInternal();
    }

    /// <summary>
    /// Can be called before or after the singleton starts, because the request flag makes Start
    /// initialise the connections if Start comes later.
    /// </summary>
    public static void Init()
    {
        initRequest = true;

        if (instance != null)
        {
            instance.InitInternal();
        }
    }

    private void InitInternal()
    {
		// Needs both a live singleton and an Init request; each call that gets past this check
		// runs Init on every connection again.
		if (instance == null || !initRequest)
		{
            return;
		}

        foreach (BaseConnection connection in connections)
        {
            connection.Init(this);
        }
    }

    /// <summary>
    /// Returns the first collected connection that is a T, or null when there is none or no
    /// singleton yet.
    /// </summary>
    public static T GetConnection<T>() where T : BaseConnection
    {
        if (instance == null)
        {
            return null;
        }

        foreach (BaseConnection connection in instance.connections)
        {
            T result = connection as T;

            if (result != null)
            {
                return result;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the live list, so callers see later additions; the typed overload returns a new
    /// filtered list instead.
    /// </summary>
    public static List<FriendConnection> GetFriends()
    {
        return instance.friends;
    }

    public static List<FriendConnection>    GetFriends(ConnectionType type)
    {
        return instance.friends.FindAll(obj => obj.connection == type);
    }

    public FriendConnection GetFriend(ConnectionType CONNECTION, string ID)
    {
        foreach (FriendConnection friend in friends)
        {
            if (friend.connection == CONNECTION && friend.connectionId == ID)
            {
                return friend;
            }
        }

        return null;
    }

    public void AddFriend(FriendConnection FRIEND)
    {
        friends.Add(FRIEND);
    }

    public void SaveProgress()
    {
        if (coSave != null)
        {
            return;
        }

        StartCoroutine(coSave = DoSave());
    }

    /// <summary>
    /// Saving waits until the game is ready, game data is loaded and no game save is in progress.
    /// </summary>
    private bool WaitForGameReady()
    {
        return Game.IsReady && Collection.IsGameDataLoaded && !Game.IsSaving;
    }

    private IEnumerator DoSave()
    {
        yield return new WaitUntil(WaitForGameReady);

        List<string> lst = new List<string>();
        List<Explore> locations = Collection.GetGroup<Explore>("explore");

        if (locations == null || locations.Count == 0)
        {
            coSave = null;
            yield break;
        }

        // Null, generated and sealed locations are skipped, and only the ids of the rest are sent.
        foreach (Location location in locations)
        {
            if (location == null)
            {
                continue;
            }

            if (location.Generated != null)
            {
                continue;
            }

            if (location.IsSealed())
            {
                continue;
            }

            lst.Add(location.Id);
        }

        RequestData rd = new RequestData
        {
            command = "SAVE",
        };

        // One player entry is added per non-null id, tagged 1 to 4 in the order facebook,
        // gamecenter, googleplay, kongregate, and each carries the same location list.
        if (me.facebookId != null)
        {
            rd.players.Add(new PlayerData
            {
                connection = 1,
                connectionId = me.facebookId,
                locations = lst.ToArray(),
            });
        }

        if (me.gamecenterId != null)
        {
            rd.players.Add(new PlayerData
            {
                connection = 2,
                connectionId = me.gamecenterId,
                locations = lst.ToArray(),
            });
        }

        if (me.googleplayId != null)
        {
            rd.players.Add(new PlayerData
            {
                connection = 3,
                connectionId = me.googleplayId,
                locations = lst.ToArray(),
            });
        }

        if (me.kongregateId != null)
        {
            rd.players.Add(new PlayerData
            {
                connection = 4,
                connectionId = me.kongregateId,
                locations = lst.ToArray(),
            });
        }

        WWWForm form = new WWWForm();
        form.AddField("data", JsonUtility.ToJson(rd));
        WWW web = new WWW(this.apiUrl, form);
        // The reply is not inspected; the request only has to finish before another save may
        // start.
        yield return web;

        coSave = null;
    }

    public void LoadProgress()
    {
        if (coLoad != null)
        {
            return;
        }

        StartCoroutine(coLoad = DoLoad());
    }

    private IEnumerator DoLoad()
    {
        // Only Facebook friends are queried. With no friends, or none from Facebook, the coroutine
        // ends without raising onFriendsUpdate.
        if (friends.Count == 0)
        {
            coLoad = null;
            yield break;
        }

        RequestData rd = new RequestData
        {
            command = "LOAD",
        };

        foreach (FriendConnection friend in friends)
        {
            if (friend.connection != ConnectionType.FACEBOOK)
            {
                continue;
            }

            // The connection code sent is the enum's integer value, and the response is matched
            // back by casting that code to ConnectionType.
            rd.players.Add(new PlayerData
            {
                connection = (int)friend.connection,
                connectionId = friend.connectionId,
            });

        }

        if (rd.players.Count == 0)
        {
            coLoad = null;
            yield break;
        }

        var form = new WWWForm();
        try
        {
            form.AddField("data", JsonUtility.ToJson(rd));
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            form = null;
            coLoad = null;
            yield break;
        }
        WWW web = new WWW(this.apiUrl, form);
        yield return web;

        // Network, serialisation and parse failures all end the load without notifying listeners.
        if (!string.IsNullOrEmpty(web.error))
        {
            coLoad = null;
            yield break;
        }

        ResponseData rsp = null;

        try
        {
            rsp = JsonUtility.FromJson<ResponseData>(web.text);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            coLoad = null;
            yield break;
        }

        if (rsp != null)
        {
            // A nonzero error code leaves the friends unchanged, but listeners are still notified
            // below.
            if (rsp.error == 0)
            {
                foreach (PlayerData pd in rsp.players)
                {
                    FriendConnection friend = GetFriend((ConnectionType)pd.connection, pd.connectionId);

                    if (friend == null)
                    {
                        continue;
                    }

                    // Each matched friend's locations are replaced with a copy of the returned
                    // array, and players not in the friend list are skipped.
                    friend.locations = (string[])pd.locations.Clone();
                }
            }
        }

        onFriendsUpdate.Invoke(null);
        coLoad = null;
    }

    #endregion METHODS
}

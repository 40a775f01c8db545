/*
 * Keeps the game's progress in PlayFab user data and applies items granted there. Connect tries a
 * Facebook login first and falls back to a login with the device id; a successful login fetches
 * inventory, the save-slot record and server time. Saves rotate through five slot keys, and the
 * info record tracks the current slot, how many are used and whether a forced recovery is due.
 * LoadGame reads the current slot, and OnLoad applies it and writes it back. Inventory items are
 * consumed one at a time, with their catalog custom data deciding the reward. The CanSave counter,
 * the _isBusy flag and a thirty-minute coroutine limit how often saves are sent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using MiniJSON;
using UnityEngine.Events;

using Facebook.Unity;

using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;

using TinkerIsland.Game.Garden;

using PlayFab;
using PlayFab.ClientModels;

public class PlayfabConnection : BaseConnection
{
    /// <summary>
    /// Set for the length of one save or load request. CanSave reads false while it is set.
    /// </summary>
    private bool _isBusy;
    /// <summary>
    /// Counts the saves still allowed. Writing CanSave true adds one and writing false subtracts
    /// one. Starting from 1, a finished save takes it to 0, and no further save is sent until
    /// AllowSaving or a load adds one back.
    /// </summary>
    private int numSaves = 1;

    /// <summary>
    /// Number of rotating save slots; slot indexes wrap to 0 through 4.
    /// </summary>
    const int MAX_NUM_OF_SAVE_GAMES = 5;

    /// <summary>
    /// Keys in PlayFab user data: saveKey plus a slot index for each save, recoverKey for the
    /// forced-recovery data, and infoKey for the slot record.
    /// </summary>
    const string saveKey = "saveGame";
    const string recoverKey = "recover";
    const string infoKey = "info";

    public PlayfabGameDataInfoEvent onSave = new PlayfabGameDataInfoEvent();
    public PlayfabGameDataInfoEvent onLoad = new PlayfabGameDataInfoEvent();
    public PlayfabGameDataInfoEvent onForceRecovery = new PlayfabGameDataInfoEvent();
    public PlayfabPlayerInfoEvent onInfo = new PlayfabPlayerInfoEvent();
    public PlayfabServerTimeEvent onServerTime = new PlayfabServerTimeEvent();

    private bool _connected = false;

    /// <summary>
    /// Set when a Facebook link succeeds or is redirected to the Facebook account. It makes the
    /// next OnInfo offer recovery even when the local game is not new.
    /// </summary>
    private bool checkSaveGame = false;

    /// <summary>
    /// Set by either login. The Facebook path publishes it to Game with an _fb suffix.
    /// </summary>
    private string playfabId = null;
    /// <summary>
    /// Which login methods the session has. LinkWithFB and RemoveCustomId check both before linking
    /// or unlinking.
    /// </summary>
    private bool _connectededWithCustomId = false;
    private bool _connectededWithFB = false;

    private GameDataInfo gameData;
    /// <summary>
    /// The slot record: current index, used count, forceRecovery flag, increment and isLoaded. It
    /// stays a default record until GetInfo replaces it.
    /// </summary>
    private GameStateInfo currentInfo = new GameStateInfo();
    /// <summary>
    /// Thirty minutes, which is 1800 seconds, between AllowSaving checks; the same instance is
    /// reused on every loop.
    /// </summary>
    private WaitForSeconds _waitForAllowSaving = new WaitForSeconds((int)TimeSpan.FromMinutes(30).TotalSeconds);

    public bool CanSave
    {
        get { return numSaves > 0 && !_isBusy; }
        // The setter does not assign a value. Each write moves the counter by one, so two writes
        // of true add two.
        set { numSaves += (value) ? 1 : -1; }
    }

    public string PlayfabId { get { return playfabId; } }

    public override void Init(SocialManager MANAGER)
    {
        base.Init(MANAGER);

        PlayFabSettings.TitleId = "YOUR_PLAYFAB_TITLE_ID";

        // Each event's listener runs the matching handler, so invoking onLoad, onSave or onInfo
        // from a request callback drives the next step.
        onLoad.AddListener(OnLoad);
        onSave.AddListener(OnSave);
        onForceRecovery.AddListener(OnForceRecovery);
        onInfo.AddListener(OnInfo);
    }

    void OnDestroy()
    {
        StopAllCoroutines();
    }

    IEnumerator _coroutine;

    /// <summary>
    /// Every thirty minutes, one save is allowed back if saving is blocked. CanSave also reads
    /// false while a request is busy, so one is added then too.
    /// </summary>
    IEnumerator AllowSaving()
    {
        while (true)
        {
            yield return _waitForAllowSaving;
            if(!CanSave)
            {
                CanSave = true;
            }
        }
    }


    void OnEnable()
    {
        // Restarted on each enable, so only one AllowSaving loop runs. OnDestroy stops all
        // coroutines.
        if (_coroutine != null)
        {
            StopCoroutine(_coroutine);
            _coroutine = null;
        }

        StartCoroutine(_coroutine = AllowSaving());
    }

    void OnDisable()
    {
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (!IsConnected)
            return;

        // On resuming from pause, when pauseStatus is false, the inventory is fetched again so
        // items granted in the meantime are consumed.
        if (!pauseStatus)
        {
            GetInventory();
        }
    }

    public override bool IsConnected
    {
        get { return isEnabled && _connected; }
    }

    public override bool IsLoggedIn
    {
        get
        {

            if (!IsConnected)
                return false;

            return true;
        }
    }

    public void LinkWithKongregate(string PLAYER_ID, string AUTH_TOKEN)
    {
        if (!IsConnected)
            return;
    }

    public void LinkWithFacebook(string ACCESS_TOKEN)
    {
        if (!IsConnected)
            return;

    }

    /// <summary>
    /// The device id is unlinked only when the session was reached through it and Facebook has also
    /// been linked.
    /// </summary>
    void RemoveCustomId()
    {
        if (!IsConnected)
            return;
        if (!_connectededWithCustomId)
            return;
        if (!_connectededWithFB)
            return;

        PlayFabClientAPI.UnlinkCustomID(new UnlinkCustomIDRequest{ CustomId=SystemInfo.deviceUniqueIdentifier }, result=>{
            Log.log(this, "Unlinked Custom Id");
            _connectededWithCustomId = false;
        }, error=>{
            Log.log(this, "Error unlinking Custom I: " + error.Error + ":" + error.ErrorMessage + error.ToString());
        });
    }

    /// <summary>
    /// Adds the Facebook token as a login to the account signed in by device id. On success, the
    /// game's PlayFab id gets the _fb suffix, the device id is unlinked, and the next info record
    /// triggers a save check. On LinkedDeviceAlreadyClaimed, the connection is dropped and
    /// ConnectWithFB is called. With the device-id flag now false, it logs in with Facebook
    /// instead.
    /// </summary>
    void LinkWithFB()
    {
        if (!IsConnected)
        {
            return;
        }

        if (!_connectededWithCustomId)
        {
            return;
        }

        if (AccessToken.CurrentAccessToken == null || string.IsNullOrEmpty(AccessToken.CurrentAccessToken.TokenString))
        {
            return;
        }

        PlayFabClientAPI.LinkFacebookAccount(new LinkFacebookAccountRequest { AccessToken = AccessToken.CurrentAccessToken.TokenString }, result =>
        {
            Log.log(this, "Linked FB account");
            _connectededWithFB = true;
            DriftwoodIsland.Game.Instance.PlayfabId = playfabId + "_fb";
            RemoveCustomId();
            checkSaveGame = true;
        }, error =>
        {
            if(error.Error == PlayFabErrorCode.LinkedDeviceAlreadyClaimed)
            {
                Log.log(this, "Facebook already linked with other account. Disconnecting and logging in with FB");
                _connectededWithCustomId = false;
                _connected = false;

                checkSaveGame = true;

                ConnectWithFB();
            }
            else
            {
                Log.log(this, "Error linking with FB: " + error.Error + ":" + error.ErrorMessage + error.ToString());
            }
        });
    }

    /// <summary>
    /// With a usable Facebook token, this either links Facebook to a device-id session or logs in
    /// with Facebook, creating the account if needed. Without a token, or when the Facebook login
    /// fails, it falls back to the device-id login. An InvalidFacebookToken error also asks the
    /// Facebook connection to refresh its token. Listeners are notified straight away and again on
    /// success.
    /// </summary>
    public void ConnectWithFB()
    {
        if (!isEnabled)
            return;

        if (AccessToken.CurrentAccessToken != null && !string.IsNullOrEmpty(AccessToken.CurrentAccessToken.TokenString))
        {
            if (_connectededWithCustomId)
            {
                //FB connected and we are signed in with CustomID. Lets link FB to PlayFab
                Log.log(this, "FB connected, but signed in with CustomID. Linking FB account...");

                LinkWithFB();
            }
            else
            {
                //Connect to Playfab with Facebook
                PlayFabClientAPI.LoginWithFacebook(new LoginWithFacebookRequest { TitleId = PlayFabSettings.TitleId, CreateAccount = true, AccessToken = AccessToken.CurrentAccessToken.TokenString }, result =>
                {
                    playfabId = result.PlayFabId;
                    DriftwoodIsland.Game.Instance.PlayfabId = playfabId + "_fb";
                    Log.log(this, "Logged in with Facebook " + playfabId);

                    _connected = true;
                    _connectededWithFB = true;

                    // This Facebook login adds one save allowance; the device-id login does not.
                    CanSave = true;

                    // The three follow-up requests are sent together, and each result is handled
                    // in its own callback.
                    GetInventory();
                    GetInfo();
                    GetTime();

                    OnUpdate.Invoke();
                }, error =>
                {
                    Log.log(this, "Error logging in player with facebook: " + error);

                    if(error.Error == PlayFabErrorCode.InvalidFacebookToken)
                    {
                        FacebookConnection fbCon = SocialManager.GetConnection<FacebookConnection>();
                        if(fbCon != null)
                        {
                            fbCon.RefreshAccessToken();
                        }
                    }

                    ConnectWithCustomId();

                });
            }
        }
        else
        {
            ConnectWithCustomId();
        }

        OnUpdate.Invoke();
    }

    void ConnectWithCustomId()
    {
        if (!isEnabled)
            return;

        Log.log(this, "Connect with custom id");
        // The device's unique identifier serves as the custom id, and CreateAccount lets the first
        // login create the account.
        var request = new LoginWithCustomIDRequest { TitleId = PlayFabSettings.TitleId, CreateAccount = true, CustomId = SystemInfo.deviceUniqueIdentifier };

        PlayFabClientAPI.LoginWithCustomID(request, result =>
        {
            playfabId = result.PlayFabId;
            DriftwoodIsland.Game.Instance.PlayfabId = playfabId;
            Log.log(this, "Logged in with custom Id " + playfabId);

            _connected = true;
            _connectededWithCustomId = true;

            GetInventory();
            GetInfo();
            GetTime();

            OnUpdate.Invoke();
        },
        error =>
        {
			Debug.Log("Error logging in player with custom ID:");
			Debug.Log(error);
			// On failure, EnforceServerTime gets false with the local UTC time, as it does when
			// GetTime fails.
			Hourglass.EnforceServerTime(false, System.DateTime.UtcNow);
        });

        OnUpdate.Invoke();
    }
    public override void Connect()
    {
        if (!isEnabled)
            return;

        Log.log(this, "Playfab.Connect");
        // Every login goes through ConnectWithFB, which chooses between Facebook and the device
        // id.
        ConnectWithFB();
    }

    public override void Logout()
    {
    }

    public void UpdateTitleData()
    {
        if(!IsConnected)
            return;

        Log.log(this, "Get title data");
        PlayFabClientAPI.GetTitleData(new GetTitleDataRequest(), 
        result => 
        {
            // Title data is parsed into GlobalSettings.
            GlobalSettings.ParsePlayfab(result.Data);
        },
        error => 
        {
            Debug.Log ("Got error getting titleData:");
            Debug.Log (error.ErrorMessage);
        });
    }

    private Dictionary<string, ItemInstance> items = new Dictionary<string, ItemInstance>();
    private Dictionary<string, CatalogItem> catalogItems = new Dictionary<string, CatalogItem>();

    void GetInventory()
    {
        if (!IsConnected)
            return;

        // Title data is refreshed with every inventory fetch.
        UpdateTitleData();

        PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(),
        result =>
        {
            // The map is rebuilt from each response and keyed by instance id, so entries from
            // earlier fetches do not remain.
            items.Clear();

            foreach (ItemInstance item in result.Inventory)
            {
                items.Add(item.ItemInstanceId, item);
            }

            // An empty inventory skips the catalog step.
            if(items.Count > 0)
            {
                GetCatalogItems();
            }

        },
        error =>
        {
            Debug.Log("Error in user inventory: " + error.ErrorMessage);
        });
    }

    void GetCatalogItems()
    {
        if (!IsConnected)
            return;

        // The catalog is requested only while none is held; later inventories reuse it.
        if(catalogItems.Count > 0)
        {
            ConsumeItems();
        }
        else
        {
            PlayFabClientAPI.GetCatalogItems(new GetCatalogItemsRequest(),
            result =>
            {
                catalogItems = new Dictionary<string, CatalogItem>();

                foreach (CatalogItem ci in result.Catalog)
                {
                    catalogItems.Add(ci.ItemId, ci);
                }

                ConsumeItems();
            },
            error =>
            {
                Debug.Log("Error in getting catalog items: " + error.ErrorMessage);
            });
        }
    }

    /// <summary>
    /// Does nothing until both the inventory and the catalog are loaded. Then each inventory item
    /// is consumed in turn.
    /// </summary>
    public void ConsumeItems()
    {
        if (items.Count == 0)
            return;

        if (catalogItems.Count == 0)
            return;

        foreach (KeyValuePair<string, ItemInstance> kvp in items)
        {
            ConsumeItem(kvp.Value);
        }
    }

    /// <summary>
    /// Consumes one use of the instance. Only after the server confirms is the catalog entry looked
    /// up. The entry's CustomData is a JSON object whose keys name reward kinds and whose values
    /// are objects of parameters, and every key is applied in turn. A missing catalog entry or
    /// CustomData that cannot be parsed grants nothing once the item is consumed.
    /// </summary>
    public void ConsumeItem(ItemInstance item)
    {
        Debug.LogFormat("Consume: {0}", item.ItemId);

        ConsumeItemRequest request = new ConsumeItemRequest
        {
            ItemInstanceId = item.ItemInstanceId,
            ConsumeCount = 1
        };

        PlayFabClientAPI.ConsumeItem(request, result =>
        {
            Debug.LogFormat("{0} consumed", item.ItemId);

            CatalogItem catalogItem = null;

            catalogItems.TryGetValue(item.ItemId, out catalogItem);

            if(catalogItem != null)
            {
                Dictionary<string, object> ht = null;

                try
                {
                    ht = MiniJSON.Json.Deserialize(catalogItem.CustomData) as Dictionary<string, object>;
                }
                catch
                {
                    return;
                }

                object obj = null;

                // For example, CustomData {"item":{"id":"x","amount":"3"}} grants 3 of item x.
                // Several keys in one object grant several rewards.
                foreach (KeyValuePair<string, object> kvp in ht)
                {
                    Dictionary<string, object> data = kvp.Value as Dictionary<string, object>;

                    switch(kvp.Key)
                    {
                        case "iap":
                            Debug.Log("Grant IAP");
                            // iap: the sku parameter picks a billing product, which the shop
                            // handles as a successful purchase.
                            data.TryGetValue("sku", out obj);

                            Debug.Log(obj as string);

                            if(obj != null)
                            {
                                BillingProduct billingProd = BillingManager.instance.GetProductWithSku(obj as string);
                                if (billingProd != null)
                                {
                                    Debug.Log("Purchasing : " + billingProd.sku);
                                    ShopManager.instance.OnPurchase(true, billingProd);
                                }
                            }
                        break;

                        case "item":
                            Item giftItem = null;
                            obj = null;

                            data.TryGetValue("id", out obj);

                            if(obj != null)
                            {
                                giftItem = DriftwoodIsland.Data.Collection.GetObject<Item>(obj as string);
                            }

                            if(giftItem != null)
                            {
                                obj = null;

                                data.TryGetValue("amount", out obj);

                                // The amount is read as a string and parsed as a float, so "3"
                                // gives 3.
                                float giftAmount = float.Parse(obj as string);

                                giftItem.Change(new Change { current = giftAmount }, ResourceChangeType.Gain, "Playfab Gift", null);

                                // The toast shows the PlayFab item's display name, not the game
                                // item's title.
                                ToastView.AddToastMessage(string.Format(Localization.Get(210), item.DisplayName), 2.5f);
                            }
                            break;

                        case "unlock":
                            Base b = null;
                            obj = null;

                            data.TryGetValue("id", out obj);
                            Log.red("find object with id: {0}", obj.ToString());

                            if(obj != null)
                            {
                                b = DriftwoodIsland.Data.Collection.GetObject(obj as string);
                            }

                            if(b != null)
                            {
                                // Only locked objects are unlocked.
                                if(b.IsLocked())
                                {
                                    Log.red("Unlocking object");
                                    b.Unlock();
                                }
                                else
                                    Log.red("Nothing happens");
                            }
                            else
                                Log.red("No object with this id is found");
                        break;

                        case "bird":
                            data.TryGetValue("skill", out obj);
                            string skillStr = obj as string;
                            data.TryGetValue("rarity", out obj);
                            string rarityStr = obj as string;

                            // Skill and rarity are parsed ignoring case, so the catalog may spell
                            // the enum names in any case.
                            SkillType skillType = (SkillType)System.Enum.Parse(typeof(SkillType), skillStr, true);
                            RarityType rarity = (RarityType)System.Enum.Parse(typeof(RarityType), rarityStr, true);

                            Bird bird = GardenHelper.GenerateBird(skillType, rarity);

                            Collection.AddObject(bird);

							// The unlock is logged as rarity_skill in lower case, with playfab as
							// the source.
							AnalyticsManager.SurvivorUnlock(
								string.Format("{0}_{1}", rarity.ToString().ToLower(), skillType.ToString().ToLower()),
								"playfab"
							);

                            Game.PeopleView.Refresh();
                            Game.PeopleView.Refresh();
                            Game.PeopleView.Group.Select(bird);
                        break;

                        case "garden":
                            data.TryGetValue("level", out obj);
                            // Only the level is set on a fresh garden save, which is then passed
                            // to SaveGardenData under the key garden.
                            int gardenLevel = Convert.ToInt32(obj);

                            GardenSaveGame gameData = new GardenSaveGame();
                            gameData.levelId = gardenLevel;

                            DriftwoodIsland.Data.Collection.SaveGardenData("garden", gameData.ToJson());
                        break;

                        case "addMemory":

                        string id;
                        string target;

                        // addMemory: the id string is added to the Memory list of the object named
                        // by target, and the list is created when missing.
                        Facebook.Unity.Utilities.TryGetValue(data, "target", out target);
                        if(!string.IsNullOrEmpty(target))
                        {
                            Facebook.Unity.Utilities.TryGetValue(data, "id", out id);

                            if(!string.IsNullOrEmpty(id))
                            {
                                Base baseObj = DriftwoodIsland.Data.Collection.GetObject(target);
                                if(baseObj.Memory == null)
                                {
                                    baseObj.Memory = new List<string>();
                                }
                                baseObj.Memory.Add(id);
                            }
                        }

                        break;

                        case "potions":
                            try
                            {
                                int num;
                                string numStr;

                                // potions and pearls: num must be a string holding a whole number.
                                // A failed lookup or parse grants nothing, and exceptions are
                                // swallowed.
                                if(Facebook.Unity.Utilities.TryGetValue(data, "num", out numStr))
                                {
                                    if(Int32.TryParse(numStr, out num))
                                    {
                                        BuffHelper.GeneratePotions(num);
                                        Game.ForageView.Refresh();
                                    }
                                }
                            }
                            catch
                            {
                            }
                        break;

                        case "pearls":
                            try
                            {
                                Log.log(this,"parse pearls");
                                int num;
                                string numStr;

                                if(Facebook.Unity.Utilities.TryGetValue(data, "num", out numStr))
                                {
                                    if(Int32.TryParse(numStr, out num))
                                    {
                                        BuffHelper.GeneratePearls(num);
                                        Game.ForageView.Refresh();
                                        Log.log(this,"everything is fine");
                                    }
                                }
                            }
                            catch
                            {
                            }
                            break;

                        case "hunt":
                            try
                            {
                                // hunt: without hunt data the whole callback returns, so later
                                // keys in the same CustomData are not applied. Otherwise level
                                // sets the hunt level, and monster, an object with id and amount,
                                // adds kills.
                                HuntState state = HuntManager.GetState();
                                if(state.Data == null)
                                {
                                    return;
                                }

                                string levelStr;
                                int level;

                                if(Facebook.Unity.Utilities.TryGetValue(data, "level", out levelStr))
                                {
                                    if(Int32.TryParse(levelStr, out level))
                                    {
                                        state.Data.Level = level;
                                    }
                                }

                                string monsterId;
                                string amountStr;
                                int amount;
                                Dictionary<string, object> monsters;

                                if(Facebook.Unity.Utilities.TryGetValue<Dictionary<string, object>>(data, "monster", out monsters))
                                {
                                    if(Facebook.Unity.Utilities.TryGetValue(monsters, "id", out monsterId))
                                    {
                                        if(Facebook.Unity.Utilities.TryGetValue(monsters, "amount", out amountStr))
                                        {
                                            if(Int32.TryParse(amountStr, out amount))
                                            {
                                                HuntManager.AddMonsterKills(monsterId, amount);
                                            }
                                        }
                                    }
                                }
                            }
                            catch
                            {

                            }
                            break;
                    }
                }


            }
        },
        error =>
        {
            Debug.Log(error);
            Debug.Log("Error comsuming item");
        });
    }

    /// <summary>
    /// Writes one save after checking the connection, the busy flag and CanSave. It advances the
    /// slot and sends the game data under the new slot key, together with the updated info record,
    /// in one UpdateUserData call. The same call removes the recover key and any slot keys past the
    /// five. Success goes through onSave to OnSave.
    /// </summary>
    public void SaveGame(string DATA)
    {
        if (!IsConnected)
        {
            Debug.LogWarning("Not Connected.");
            return;
        }

        if (_isBusy)
        {
            Debug.LogWarning("Already saving on Playfab");
            return;
        }

        if(!CanSave)
        {
            Debug.LogError ("Can't update anymore in this session");
            return;
        }

        _isBusy = true;

        // The record as it was, put back when this save is not written, so the slot index and the
        // used count move on only with a written slot.
        GameStateInfo previousInfo = currentInfo;

        // The slot advances before writing, so the oldest of the five is overwritten; current 4
        // becomes (4+1)%5 = 0.
        currentInfo.current = (currentInfo.current + 1) % MAX_NUM_OF_SAVE_GAMES;

        List<string> keysToRemove = new List<string>();
        keysToRemove.Add(recoverKey);

        // Slots left over from a record with more than five used are pruned. With used at 7,
        // saveGame5 and saveGame6 are removed.
        if (currentInfo.used > MAX_NUM_OF_SAVE_GAMES)
        {
            for (int i = MAX_NUM_OF_SAVE_GAMES; i < currentInfo.used; i++)
            {
                string keyName = saveKey + i;
                keysToRemove.Add(keyName);
            }
        }

        // used counts filled slots and never goes above five: 3 becomes 4, and 5 stays 5.
        currentInfo.used = Mathf.Min(currentInfo.used + 1, MAX_NUM_OF_SAVE_GAMES);

        currentInfo.forceRecovery = false;
        // A new save clears the recovery flag and records the current save-load increment.
        currentInfo.increment = Collection.SaveLoad.Increment;

        GameDataInfo saveGameData = GameDataInfo.Deserialize(DATA);

        // Game data longer than 99900 characters is refused before any request is sent.
        if(saveGameData.gameData.Length > 99900)
        {
			Debug.LogWarningFormat("Over the limit. Will not save : {0}", saveGameData.gameData.Length);
            currentInfo = previousInfo;
            _isBusy = false;
            return;
        }

        string saveKeyName = CurrentSaveKey();
        string updateData = GameDataInfo.Serialize(saveGameData);
        string updateInfo = GameStateInfo.Serialize(currentInfo);

        // An empty serialised string or key stops the save before the request is built.
        if(string.IsNullOrEmpty(updateData) || string.IsNullOrEmpty(updateInfo) || string.IsNullOrEmpty(saveKeyName) || string.IsNullOrEmpty(infoKey))
        {
            Debug.LogWarningFormat("Something went wrong with preparing data to be sent!");
            currentInfo = previousInfo;
            _isBusy = false;
            return;
        }

        try
        {
            UpdateUserDataRequest request = new UpdateUserDataRequest
            {
                Data = new Dictionary<string, string>() { 
                    {saveKeyName, updateData }, { infoKey, updateInfo }
                },

                KeysToRemove = keysToRemove
            };

            PlayFabClientAPI.UpdateUserData(request, result =>
            {
                onSave.Invoke(saveGameData);
            }, error =>
            {
                // On failure the record is put back and the busy flag is cleared; CanSave is
                // unchanged, so a later call may retry.
                currentInfo = previousInfo;
                _isBusy = false;
            });
        }
        catch (Exception ex)
        {
            Fabric.Crashlytics.Crashlytics.RecordCustomException("PlayfabConnectionException.SaveGame", ex.Message, ex.StackTrace);
            currentInfo = previousInfo;
            _isBusy = false;
        }
    }

    /// <summary>
    /// Ends a successful save: busy is cleared and one save allowance is used up. With the usual
    /// count of one, no further save is sent until AllowSaving or a load adds one.
    /// </summary>
    void OnSave(GameDataInfo gameDataInfo)
    {
        _isBusy = false;
        CanSave = false;
    }

    /// <summary>
    /// Requests only the current slot's key, as set by the latest info record. The callback passes
    /// the decoded data to OnLoad through onLoad.
    /// </summary>
    public void LoadGame()
    {
        if (!IsConnected)
        {
            Debug.LogError("Not Connected.");
            return;
        }

        if (_isBusy)
        {
            Debug.Log("Already loading");
            return;
        }

        _isBusy = true;

        GetUserDataRequest request = new GetUserDataRequest
        {
            Keys = new List<string>() { CurrentSaveKey() }
        };

        PlayFabClientAPI.GetUserData(request, result =>
        {
            // The load is over even when the slot holds no record.
            _isBusy = false;
            foreach (KeyValuePair<string, UserDataRecord> record in result.Data)
            {
                // Only the record for the current slot is used, so an empty or missing slot loads
                // nothing.
                if (record.Key == CurrentSaveKey())
                {
                    GameDataInfo gameDataInfo = GameDataInfo.Deserialize(record.Value.Value);
                    onLoad.Invoke(gameDataInfo);
                }
            }
        }, error =>
        {
            _isBusy = false;
        });
    }

    /// <summary>
    /// Decodes and rebuilds the game data, and only when that works is the load deferred to
    /// DelayedLoad and the same data saved into the next slot. CanSave is raised before the save so
    /// it can be written, and again after. From 0, the two writes give 2, and OnSave then leaves 1.
    /// </summary>
    void OnLoad(GameDataInfo gameDataInfo)
    {
        // Cleared first because SaveGame below refuses to run while it is set, and the
        // forced-recovery path reaches here without going through LoadGame.
        _isBusy = false;

        byte[] saveGameData = Collection.SaveLoad.Decode(gameDataInfo.gameData);

        GameData gameData = Collection.SaveLoad.GameDataFromByteArray (saveGameData);
        if (gameData != null)
        {
            StartCoroutine(DelayedLoad(gameData));

            CanSave = true;
            currentInfo.forceRecovery = false;
            SaveGame(gameDataInfo.gameData);
            CanSave = true;
        }
    }

    /// <summary>
    /// Waits until the game reports ready and not saving, so the load does not run during a save.
    /// It then loads the data and refreshes live events and the game.
    /// </summary>
    IEnumerator DelayedLoad(GameData gameData)
    {
        yield return new WaitUntil(() => 
        {
            return Game.IsReady && !Game.IsSaving;
        });

        DataLoader.Instance.Load(gameData);
		LiveEventManager.instance.ForceLiveEventUpdate();
        Game.Instance.Refresh();
        yield return null;
    }

    /// <summary>
    /// Fetches the info record. When present, it replaces currentInfo, is marked loaded, and goes
    /// to OnInfo through onInfo. With no record, currentInfo stays as it was.
    /// </summary>
    public void GetInfo()
    {
        if (!IsConnected)
        {
            Debug.LogError("Not Connected.");
            return;
        }

        GetUserDataRequest request = new GetUserDataRequest
        {
            Keys = new List<string>() { infoKey }
        };

        PlayFabClientAPI.GetUserData(request, result =>
        {
            Debug.Log("Info received");

            foreach (KeyValuePair<string, UserDataRecord> record in result.Data)
            {
                if (record.Key == infoKey)
                {
                    currentInfo = GameStateInfo.Deserialize(record.Value.Value);
                    currentInfo.isLoaded = true;
                    onInfo.Invoke(currentInfo);
                }
            }
        },
        error =>
        {
            Debug.LogWarning("Cannot get User Info " + error.ErrorMessage);
        });
    }

    void OnInfo(GameStateInfo info)
    {
        UnityEngine.Debug.Log("Playfab.OnInfo(): " + info.current + "," + info.used + "," + info.forceRecovery + "," + info.isLoaded);


        currentInfo = info;
        // The recovery view is offered when a save check is pending or the local game is new, and
        // the server holds at least one slot and no forced recovery. checkSaveGame is cleared only
        // when the view is shown.
        if (checkSaveGame || Collection.IsNewGame)
        {
            if (currentInfo.used > 0 && !currentInfo.forceRecovery)
            {
                checkSaveGame = false;

                if(_connectededWithFB)
                {
                    RecoveryView.instance.descriptionId = RecoveryView.FOUND_FB_GAME;
                }
                else
                {
                    RecoveryView.instance.descriptionId = RecoveryView.FOUND_DEVICE_GAME;
                }

                RecoveryView.instance.Show();
            }
        }

        // A forced recovery loads the recover record directly, without asking the player.
        if (currentInfo.forceRecovery)
        {
            ForceRecovery();
        }
    }

    /// <summary>
    /// Reads the recover key. Its data goes through onForceRecovery to OnLoad, like a normal load,
    /// and request errors are ignored.
    /// </summary>
    void ForceRecovery()
    {
        if (!IsConnected)
        {
            Debug.LogError("Not Connected.");
            return;
        }

        GetUserDataRequest request = new GetUserDataRequest
        {
            Keys = new List<string>() { recoverKey }
        };

        PlayFabClientAPI.GetUserData(request, result =>
        {
            Debug.Log("Info received");

            foreach (KeyValuePair<string, UserDataRecord> record in result.Data)
            {
                if (record.Key == recoverKey)
                {
                    GameDataInfo data = GameDataInfo.Deserialize(record.Value.Value);
                    onForceRecovery.Invoke(data);
                }
            }
        },
        error =>
        {
        });
    }

    void OnForceRecovery(GameDataInfo info)
    {
        OnLoad(info);
    }

    /// <summary>
    /// Slot index 2, for example, gives saveGame2.
    /// </summary>
    public string CurrentSaveKey()
    {
        return saveKey + currentInfo.current;
    }

    /// <summary>
    /// When Hourglass does not allow a check, or the request fails, local UTC time is passed with
    /// false. A successful response passes the server time with true. Nothing is passed while
    /// disconnected or logged out.
    /// </summary>
    public void GetTime()
    {
        if(!Hourglass.CanCheck)
        {
            Hourglass.EnforceServerTime(false, System.DateTime.UtcNow);
            return;
        }

        if(!IsConnected)
        {
            return;
        }

        if(!IsLoggedIn)
        {
            return;
        }

        GetTimeRequest request = new GetTimeRequest();

        PlayFabClientAPI.GetTime(request, result => 
        {
            Hourglass.EnforceServerTime(true, result.Time);
        },
        error =>
        {
            Hourglass.EnforceServerTime(false, DateTime.UtcNow);
        });
    }
}

[System.Serializable]
public class RequestData
{
    public string command;
    public List<PlayerData> players = new List<PlayerData>();
}

[System.Serializable]
public class ResponseData
{
    public int error;
    public string description;
    public PlayerData[] players;
}

[System.Serializable]
public class PlayerData
{
    public int connection;
    public string connectionId;
    public string[] locations;
}

/// <summary>
/// One friend from a social connection, found by connection type and connectionId. The connection
/// classes fill in name and image.
/// </summary>
[System.Serializable]
public class FriendConnection
{
    public ConnectionType connection;
    public string connectionId;
    public string name;
    public string imageUrl;
    public Texture2D image;
    public string[] locations;
    public string currentLocation;
}

public class MyConnections
{
    public string facebookId;
    public string gamecenterId;
    public string googleplayId;
    public string kongregateId;
}

/// <summary>
/// UnityEvent that hands a FriendConnection to its listeners.
/// </summary>
public class SocialEvent : UnityEvent<FriendConnection>
{
}

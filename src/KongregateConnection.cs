/*
 * Wraps the Kongregate mobile SDK. Connect sets the SDK options, initialises the API once and
 * registers listeners, and after that every SDK event arrives in HandleKongregateEvent. That
 * handler records player and session ids, stores the user id and loads friends after login, hands
 * the game auth token to the PlayFab connection, and settles pending purchases once receipt
 * verification completes. The purchase methods report the start and finish of in-app purchases to
 * the SDK's analytics. HandleSwrveAction turns semicolon-separated action strings from Swrve
 * messages into rewards, links and toasts. Most members do nothing until Connect has set the
 * kongregate field.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.Purchasing;
using DriftwoodIsland.Logic;

public class KongregateConnection : BaseConnection {
	/// <summary>
	/// Set only in Connect. Null means the SDK is not initialised, and IsConnected depends on it.
	/// </summary>
	private KongregateAPI kongregate = null;
	/// <summary>
	/// Holds the running friend-load coroutine. Non-null means a load is in progress, and
	/// DoLoadFriends sets it back to null when it ends.
	/// </summary>
	private IEnumerator _loadFriends = null;

	public KongregateConnection() { }

    public override void Init(SocialManager MANAGER) {
        Debug.Log(SystemInfo.deviceUniqueIdentifier);
        base.Init(MANAGER);
        // With connectOnInit set, the SDK is set up during Init instead of on the first Connect.
        if (connectOnInit) Connect();
    }

    /// <summary>
    /// Returns false when the event is not queued because the connection is disabled or the SDK is
    /// not up. A null payload is replaced by an empty dictionary.
    /// </summary>
    public bool SendEvent(string EVENT_ID, Dictionary<string, object> DATA) {
        if (!isEnabled || kongregate == null) return false;
        if (DATA == null) DATA = new Dictionary<string, object>(0);
        kongregate.Analytics.AddEvent(EVENT_ID, DATA);

        return true;
    }

    public void TasksStart() {
        SendEvent("swrve.TasksStarted",null);
    }

    public void UpdateCommonProps() {
        if (!IsConnected) return;
        kongregate.Analytics.UpdateCommonProps();
    }

    public void Purchase(BillingProduct PRODUCT) {
        if (!isEnabled || kongregate == null) return;
        // The purchase is recorded under the product's store-specific id with a quantity of 1.
        kongregate.Analytics.StartPurchase(PRODUCT.product.definition.storeSpecificId, 1, PRODUCT.GetAnalyticsField(false));
    }
    public void PurchaseFailed(BillingProduct PRODUCT, string ID) {
        if (!IsConnected) return;
        string reason = ID;

        // Common properties are refreshed before each FinishPurchase so the record carries current
        // analytics data.
        UpdateCommonProps();
        kongregate.Analytics.FinishPurchase("FAIL", reason, PRODUCT.GetAnalyticsField(false));
    }
    public void PurchaseSuccessNoReceipt(BillingProduct PRODUCT)
    {
        if (!IsConnected) return;

        // The purchase is reported to the billing manager as verified before the success is sent
        // to analytics.
        BillingManager.instance.OnVerifyReceipt(PRODUCT, true);

        UpdateCommonProps();
        kongregate.Analytics.FinishPurchase("SUCCESS", PRODUCT.product.transactionID, PRODUCT.GetAnalyticsField(true));
    }
    public void VerifyReceiptIOS(string transactionID) {
        KongregateAPI.GetAPI().Mtx.VerifyTransactionId(transactionID);
    }
    public void VerifyReceiptAndroid(string googleReceiptJSON, string googleSignature) {
        KongregateAPI.GetAPI().Mtx.VerifyGoogleReceipt(googleReceiptJSON, googleSignature);
    }
    /// <summary>
    /// Returns true only when the JSON parses to an object with a non-empty orderId string. A parse
    /// failure, a root that is not an object, or a missing or empty id all give false; for example
    /// {"orderId":""} gives false.
    /// </summary>
    public bool CheckAndroidReciept(string json) {
        if (!IsConnected) return false;
        try
        {
            Dictionary<string, object> wrapper = (Dictionary<string, object>)MiniJSON.Json.Deserialize(json);
            if (!wrapper.ContainsKey("orderId") || string.IsNullOrEmpty(wrapper["orderId"] as string))
            {
                return false;
            }
        }
        catch (System.Exception)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Runs when the SDK reports that receipt verification finished. Each pending purchase is
    /// checked by its key. One still PROCESSING is copied into a new map, while a VALID or INVALID
    /// one is granted or refused, reported and confirmed with the billing manager. A status other
    /// than these three is confirmed without being granted or reported. The pending map is then
    /// replaced, so only purchases still in progress are checked on the next event.
    /// </summary>
    private void OnReceiptVerificationComplete()
    {
        Debug.Log("OnReceiptVerificationComplete");

        Dictionary<string,Product> pending = BillingManager.instance.PendingPurchases;
        // The still-pending entries go into a new map, because the pending map cannot be changed
        // while its keys are being enumerated.
        Dictionary<string, Product> again = new Dictionary<string, Product>();
        foreach (string reference in pending.Keys)
        {
            string status = KongregateAPI.GetAPI().Mtx.ReceiptVerificationStatus(reference);
            if (status != "PROCESSING")
            {
                Debug.Log("Verification for " + reference + " is " + status);
                Product current = pending[reference];
                BillingProduct bill = BillingManager.instance.GetBillingProduct(current);
                string reciept = current.receipt;
                // The stored receipt is a JSON wrapper whose Payload field is itself a JSON string
                // holding the purchase json and its signature, so it is parsed twice.
                Dictionary<string, object> wrapper = Kongregate.Json.Deserialize(reciept) as Dictionary<string, object>;
                Dictionary<string, object> payload = Kongregate.Json.Deserialize(wrapper["Payload"] as string) as Dictionary<string, object>;
                string purchaseDataJson = payload["json"] as string;
                string signature = payload["signature"] as string;
                if (status == "VALID") {
                    BillingManager.instance.OnVerifyReceipt(bill, true);
                    UpdateCommonProps();
                    // The signature is passed only with a successful purchase; the failure report
                    // leaves it out.
                    KongregateAPI.GetAPI().Analytics.FinishPurchase("SUCCESS", purchaseDataJson, bill.GetAnalyticsField(true), signature);
                }
                else if (status == "INVALID") {
                    BillingManager.instance.OnVerifyReceipt(bill, false);
                    UpdateCommonProps();
                    KongregateAPI.GetAPI().Analytics.FinishPurchase("RECEIPT_FAIL", purchaseDataJson, bill.GetAnalyticsField(false));
                }

                BillingManager.instance.ConfirmPendingPurchase(bill);

            }
            else {
                Debug.Log("Still waiting on verification for " + reference);

                again[reference] = BillingManager.instance.PendingPurchases[reference];
            }
        }
        BillingManager.instance.PendingPurchases = again;
    }

    public override bool IsConnected {
        get { return isEnabled && kongregate != null; }
    }

    public override bool IsLoggedIn {
        get {
            if (!IsConnected) return false;
            // A guest session counts as connected but not as logged in.
            if (kongregate == null || kongregate.Services.IsGuest()) return false;

            return true;
        }
    }

    public void OpenSupport() {
        if (IsConnected) kongregate.Mobile.OpenKongregateWindow("support");
    }
    public void OpenPrivacy()
    {
        if (IsConnected) kongregate.Mobile.OpenKongregateWindow("privacy");
    }
    public void OpenTopic() {
        if (IsConnected) kongregate.Mobile.OpenKongregateWindow("topics");
    }
    public void OpenGuildChat() {
        if (IsConnected) kongregate.Mobile.OpenKongregateWindow("guild_chat");
    }

    public override void Logout() {
    }

    public override void Connect()
    {
        if (!isEnabled) return;
        // Once the SDK is initialised, Connect only opens the Kongregate window.
        if (kongregate != null) { kongregate.Mobile.OpenKongregateWindow(); return; }

        KongregateAPI.Settings.WebEnabled = true;
        KongregateAPI.Settings.Debug = false;
        KongregateAPI.Settings.ButtonCalcScreenCoordinates = false;
        KongregateAPI.Settings.SwrveAppId = 0;
        KongregateAPI.Settings.SwrveApiKey = "YOUR_SWRVE_API_KEY";
        KongregateAPI.Settings.SwrveConfig = new Dictionary<string, object>()
        {
            { "swrve.senderId", "YOUR_PUSH_SENDER_ID" }
        };
        KongregateAPI.Settings.AdjustAppToken = "YOUR_ADJUST_APP_TOKEN";
        KongregateAPI.Settings.AdjustEventTokenMap = new Dictionary<string, object>()
        {
            { "sale", "YOUR_ADJUST_SALE_TOKEN" },
            { "install", "YOUR_ADJUST_INSTALL_TOKEN" },
            { "session", "YOUR_ADJUST_SESSION_TOKEN" }
        };
        KongregateAPI.Settings.AdjustEnvironment = "production";

		kongregate = KongregateAPI.Initialize( 0L, "YOUR_KONGREGATE_API_KEY" );
		// Every SDK event is routed to HandleKongregateEvent by name; the JSON payload is not
		// used.
		kongregate.SetEventBundleListener(this.gameObject, (eventName, eventJSON) => {
            HandleKongregateEvent(eventName);
        });
        // The SDK calls this back for common analytics properties, which are taken from
        // AnalyticsManager each time.
        kongregate.Analytics.SetCommonPropsCallback( ()=> {
            return AnalyticsManager.GetAnalyticsData(false);
        });
        kongregate.Mobile.ButtonSetNativeRendering(false);
        // Swrve button actions are delivered by object name to the method named HandleSwrveAction,
        // so renaming either one breaks the link.
        kongregate.Analytics.SetSwrveButtonListener(this.gameObject.name, "HandleSwrveAction");

        // Listeners are told straight away, before any login event arrives.
        OnUpdate.Invoke();
    }

    /// <summary>
    /// Action text is a list separated by ';', and each entry is split at its first '/' into kind
    /// and value. For example 'resource_wood/50;toast/Thanks' adds 50 wood and builds one toast,
    /// 'Received 50&lt;sprite…&gt;' followed by a line break and 'Thanks'. Empty entries, entries
    /// without a '/' or with an empty side, and unknown kinds are skipped. Any exception stops the
    /// remaining entries and is logged, and the toast built so far is not shown.
    /// </summary>
    public void HandleSwrveAction(string action) {
        if (string.IsNullOrEmpty(action)) return ;
        Log.green("Handle Swrve Action", action);
        try {
            string[] actions = action.Split(';');

            if (actions.Length == 0) return;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < actions.Length; i++)
            {
                if (string.IsNullOrEmpty(actions[i])) continue;
                string[] elements = actions[i].Split(new char[] { '/' }, 2);
                if (elements.Length != 2 || string.IsNullOrEmpty(elements[0]) || string.IsNullOrEmpty(elements[1])) continue;

                switch (elements[0].ToLower())
                {
                    case "resource_food":
                    case "resource_wood":
                    case "resource_stone":
                    case "resource_rope":
                    case "resource_metal":
                    case "resource_coal":
                    case "resource_gem":
                        int val;
                        // Only positive whole amounts are granted; '0', '-5' or text that is not a
                        // number are ignored.
                        if (int.TryParse(elements[1], out val) && val > 0) {
                            // The kind itself, lower-cased, is used as the resource's collection
                            // id.
                            DriftwoodIsland.Data.Resource res = DriftwoodIsland.Data.Collection.GetObject<DriftwoodIsland.Data.Resource>(elements[0].ToLower());
                            res.Change(new DriftwoodIsland.Data.Change { current = val }, DriftwoodIsland.Logic.ResourceChangeType.Gain, "Swerve InApp message");
                            sb.AppendFormat("Received {0}<sprite name=\"{1}\">\n", val, res.IconInfo.GroupIconId);
                            AudioController.Play("reward_claim");
                        }
                        break;
                    case "url":
                        Application.OpenURL(elements[1]);
                        break;
                    case "toast":
                        sb.Append(elements[1]);
                        break;
                    case "iap":
                        if (BillingManager.instance == null) break;
                        Log.green("Try to purchase", elements[1]);
                        BillingManager.instance.Purchase(elements[1]);
                        break;
                    case "update":
                        if (elements[1] == "language") {
                            PlayerPrefs.DeleteKey("last_language_update_check");
                        }
                        break;
                    case "item":
                        // The value is split again at its first '/' into item id and amount. An
                        // amount that fails to parse grants 0.
                        string[] subElements = elements[1].Split(new char[] { '/' }, 2);
                        DriftwoodIsland.Data.Item item = DriftwoodIsland.Data.Collection.GetObject<DriftwoodIsland.Data.Item>(subElements[0].ToLower());
                        if (item != null) {
                            int subval = 0;
                            int.TryParse(subElements[1], out subval);
                            item.Change(new DriftwoodIsland.Data.Change { current = subval }, DriftwoodIsland.Logic.ResourceChangeType.Gain, "Swerve InApp message");
                            sb.AppendFormat("Received {0} {1} ", subval, item.DescriptionInfo.Title);
                            AudioController.Play("reward_claim");
                        }
                        break;
                    case "unlock":
                        // The value is used as a collection id as it stands, and an object that is
                        // not found is skipped.
                        DriftwoodIsland.Data.Base unlock = DriftwoodIsland.Data.Collection.GetObject(elements[1]);
                        if (unlock != null)
                            unlock.Unlock();
                        break;
                }
            }

            // One toast shows everything collected from all entries, for 2.5 seconds.
            if(sb.Length > 0)
                DriftwoodIsland.ToastView.AddToastMessage(sb.ToString(), 2.5f);
        }
        catch(Exception e) {
            Debug.LogWarning("Error handling swrve action: " + action + "\n" + e.StackTrace);
        }
    }

    private void LoadFriends() {
        // A load that is already running is not started again.
        if (_loadFriends != null) return;
        StartCoroutine(_loadFriends = DoLoadFriends());
    }
    private IEnumerator DoLoadFriends() {
        // Without a stored Kongregate id there is no user to look up.
        if (manager.me.kongregateId == null) { _loadFriends = null; yield break; }

        WWW req = null;
        try
        {
            req = new WWW("http://api.kongregate.com/api/user_info.json?user_id=" + manager.me.kongregateId + "&friends=true");
        }
        catch(Exception e)
        {
            Fabric.Crashlytics.Crashlytics.Log("KongregateConnection.DoLoadFriends.WWW: " + e.StackTrace);
        }
        
        // Yielding the request suspends the coroutine until the download finishes.
        yield return req;

        try
        {
            if (req != null && string.IsNullOrEmpty(req.error) && req.text != null)
            {
                var json = (Dictionary<string, object>)MiniJSON.Json.Deserialize(req.text);

                // The response lists friend_ids and friends as parallel arrays, so the name at
                // index i belongs to the id at index i. Known friends are updated and new ones are
                // added.
                if (json["success"].ToString().ToLower() == "true")
                {
                    List<object> friend_ids = (List<object>)json["friend_ids"];
                    List<object> friends = (List<object>)json["friends"];
                    for (int i = 0; i < friend_ids.Count; i++)
                    {
                        string id = friend_ids[i].ToString();
                        FriendConnection f = manager.GetFriend(ConnectionType.KONGREGATE, id);
                        if (f == null)
                        {
                            f = new FriendConnection() { connection = ConnectionType.KONGREGATE, connectionId = id };
                            manager.AddFriend(f);
                        }

                        f.name = friends[i].ToString();
                    }
                }
            }
            else if (req != null && !string.IsNullOrEmpty(req.error))
            {
                Debug.LogError(req.error);
            }
        }
        catch(Exception e)
        {
            // Any parse error is logged, and _loadFriends is still cleared below so a later load
            // can start.
            Fabric.Crashlytics.Crashlytics.Log("KongregateConnection.DoLoadFriends.Parse: " + e.StackTrace);
        }
    
        _loadFriends = null;
    }

    private void ParseDeepLink(string URL) {
        if (URL == null) return;
        Log.blue("Parse Deep Link", URL);
    }

    /// <summary>
    /// Player and session ids are copied to Game on every event, with failures ignored, before the
    /// event is handled by name. At the end the event is passed back to the SDK through
    /// MessageReceived, whichever case ran.
    /// </summary>
    private void HandleKongregateEvent(string eventName) {
        try
        {
            DriftwoodIsland.Game.Instance.userId = kongregate.Analytics.GetAutoStringProperty("player_id");
            DriftwoodIsland.Game.Instance.sessionId = kongregate.Analytics.GetAutoStringProperty("session_id");
        }
        catch { }
		switch (eventName) {

			case "KONG_API_EVENT_READY":
                try
                {
                    Fabric.Crashlytics.Crashlytics.SetUserIdentifier(kongregate.Analytics.GetAutoStringProperty("player_id"));
                }
                catch { }
                ParseDeepLink(this.kongregate.Mobile.GetOpenURL());
                break;
            
    			case "KONG_API_EVENT_LOGIN_COMPLETE": 
    			case "KONG_API_EVENT_USER_CHANGED":
    				// Guests are not recorded. Only a real user's id is saved and used to load
    				// friends, and listeners are notified either way.
    				if (!kongregate.Services.IsGuest()) {
    					string id = kongregate.Services.GetUserId().ToString();

    					manager.me.kongregateId = id;
    					manager.SaveProgress();

    					LoadFriends();
    				}
    				OnUpdate.Invoke();
    				break;

    			case "KONG_API_EVENT_GAME_AUTH_TOKEN_CHANGED":
    				if (!kongregate.Services.IsGuest()) {
                        // The PlayFab connection, if one exists, gets the user id and the game
                        // auth token.
                        PlayfabConnection p = SocialManager.GetConnection<PlayfabConnection>();
                        if (p != null) p.LinkWithKongregate(kongregate.Services.GetUserId().ToString(), kongregate.Services.GetGameAuthToken());
                    }
    				OnUpdate.Invoke();
    				break;

    			case "KONG_API_EVENT_OPEN_DEEP_LINK":
				ParseDeepLink(this.kongregate.Mobile.GetOpenURL());
                break;

    			case "KONG_API_EVENT_OPENING_KONGREGATE":
                
				break;

			case "KONG_API_EVENT_CLOSED_KONGREGATE":
                
				break;
			
			
			case "KONG_API_EVENT_USER_INVENTORY":
                
				break;
			
			case "KONG_API_EVENT_SERVICE_UNAVAILABLE":
                
				break;
            
			case "KONG_API_EVENT_RECEIPT_VERIFICATION_COMPLETED":
                OnReceiptVerificationComplete();
				break;
			
			case "KONG_API_EVENT_SWRVE_RESOURCES_UPDATED":
                // Swrve resource updates are parsed into GlobalSettings.
                GlobalSettings.ParseSwrve(kongregate.Analytics);
				break;
            
			case "KONG_API_EVENT_NOTIFICATION_COUNT_UPDATED":
                
				break;
		}

		kongregate.MessageReceived (eventName);
	}
}

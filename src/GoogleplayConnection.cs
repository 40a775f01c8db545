/*
 * Connects the game to Google Play Games. Init configures and activates the platform once per
 * instance, may start a silent sign-in, and fills a static table that maps the game's achievement
 * ids to Play Games ids. Connect starts an interactive sign-in, and both sign-in paths end in
 * OnLogin. OnLogin stores the player id on the manager's record, saves progress and requests the
 * friend list. OnLoadFriends merges those friends into the manager's list and reloads progress.
 * Two flags stop a second sign-in or friend request from starting while one is in flight, and
 * OnUpdate is raised after sign-in and sign-out.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine.SocialPlatforms;

public class GoogleplayConnection : BaseConnection {
    [SerializeField]
    public bool useSaveGame = false;

    /// <summary>
    /// Only Connect sets this and only OnLogin clears it. While it is true, Connect and Logout
    /// return without acting. The silent sign-in started in Init does not set it.
    /// </summary>
    private bool _authenticating = false;
    private bool _loadingFriends = false;

    /// <summary>
    /// Static, so every instance shares it. It is filled only by the first Init that gets past the
    /// enabled check, and the Count check in Init skips refilling on later calls.
    /// </summary>
    private static Dictionary<string, string> storeIds = new Dictionary<string, string>();

    public GoogleplayConnection() {}

    public override void Init(SocialManager MANAGER) {
        // Once manager is set, later calls return here, so the platform is not configured or
        // activated twice.
        if (manager != null) return;
        base.Init(MANAGER);

        // A disabled connection neither activates the platform nor fills the id table.
        if (!isEnabled) return;

        PlayGamesClientConfiguration.Builder builder = new PlayGamesClientConfiguration.Builder();

        PlayGamesPlatform.InitializeInstance(builder.Build());
        PlayGamesPlatform.Activate();
        // The true flag makes this a silent sign-in attempt. Its result goes through OnLogin, the
        // same as Connect's.
        if (connectOnInit) PlayGamesPlatform.Instance.Authenticate(new Action<bool>(OnLogin), true);

        // Dictionary.Add throws on a key that is already present, so the table is filled only
        // while it is empty.
        if (storeIds.Count > 0) return;
        storeIds.Add("achievement_toolsmith_3", "CggI7fnB1mAQAhAn");
        storeIds.Add("achievement_chiseler_1", "CggI7fnB1mAQAhAK");
        storeIds.Add("achievement_chiseler_2", "CggI7fnB1mAQAhAL");
        storeIds.Add("achievement_chiseler_3", "CggI7fnB1mAQAhAM");
        storeIds.Add("achievement_developer_3", "CggI7fnB1mAQAhAw");
        storeIds.Add("achievement_tailor_1", "CggI7fnB1mAQAhAH");
        storeIds.Add("achievement_tailor_2", "CggI7fnB1mAQAhAI");
        storeIds.Add("achievement_tailor_3", "CggI7fnB1mAQAhAJ");
        storeIds.Add("achievement_developer_1", "CggI7fnB1mAQAhAu");
        storeIds.Add("achievement_developer_2", "CggI7fnB1mAQAhAv");
        storeIds.Add("achievement_gold_digger_1", "CggI7fnB1mAQAhAN");
        storeIds.Add("achievement_gold_digger_2", "CggI7fnB1mAQAhAO");
        storeIds.Add("achievement_gold_digger_3", "CggI7fnB1mAQAhAP");
        storeIds.Add("achievement_logroller_1", "CggI7fnB1mAQAhAE");
        storeIds.Add("achievement_logroller_2", "CggI7fnB1mAQAhAF");
        storeIds.Add("achievement_logroller_3", "CggI7fnB1mAQAhAG");
        storeIds.Add("achievement_chum_1", "CggI7fnB1mAQAhAi");
        storeIds.Add("achievement_chum_2", "CggI7fnB1mAQAhAj");
        storeIds.Add("achievement_chum_3", "CggI7fnB1mAQAhAk");
        storeIds.Add("achievement_healer_1", "CggI7fnB1mAQAhAo");
        storeIds.Add("achievement_healer_2", "CggI7fnB1mAQAhAp");
        storeIds.Add("achievement_healer_3", "CggI7fnB1mAQAhAq");
        storeIds.Add("achievement_taskmaster_1", "CggI7fnB1mAQAhAc");
        storeIds.Add("achievement_taskmaster_3", "CggI7fnB1mAQAhAe");
        storeIds.Add("achievement_hefty_eater_1", "CggI7fnB1mAQAhAB");
        storeIds.Add("achievement_hefty_eater_2", "CggI7fnB1mAQAhAC");
        storeIds.Add("achievement_hefty_eater_3", "CggI7fnB1mAQAhAD");
        storeIds.Add("achievement_brawler_1", "CggI7fnB1mAQAhAT");
        storeIds.Add("achievement_brawler_2", "CggI7fnB1mAQAhAU");
        storeIds.Add("achievement_brawler_3", "CggI7fnB1mAQAhAV");
        storeIds.Add("achievement_taskmaster_2", "CggI7fnB1mAQAhAd");
        storeIds.Add("achievement_architect_1", "CggI7fnB1mAQAhAZ");
        storeIds.Add("achievement_architect_2", "CggI7fnB1mAQAhAa");
        storeIds.Add("achievement_architect_3", "CggI7fnB1mAQAhAb");
        storeIds.Add("achievement_part_role_1", "CggI7fnB1mAQAhAf");
        storeIds.Add("achievement_part_role_2", "CggI7fnB1mAQAhAg");
        storeIds.Add("achievement_part_role_3", "CggI7fnB1mAQAhAh");
        storeIds.Add("achievement_consumer_1", "CggI7fnB1mAQAhAr");
        storeIds.Add("achievement_consumer_2", "CggI7fnB1mAQAhAs");
        storeIds.Add("achievement_consumer_3", "CggI7fnB1mAQAhAt");
        storeIds.Add("achievement_miner_1", "CggI7fnB1mAQAhAQ");
        storeIds.Add("achievement_miner_2", "CggI7fnB1mAQAhAR");
        storeIds.Add("achievement_miner_3", "CggI7fnB1mAQAhAS");
        storeIds.Add("achievement_adventurer_1", "CggI7fnB1mAQAhAW");
        storeIds.Add("achievement_adventurer_2", "CggI7fnB1mAQAhAX");
        storeIds.Add("achievement_adventurer_3", "CggI7fnB1mAQAhAY");
        storeIds.Add("achievement_toolsmith_1", "CggI7fnB1mAQAhAl");
        storeIds.Add("achievement_toolsmith_2", "CggI7fnB1mAQAhAm");
        storeIds.Add("achievement_hunt_1", "CggI7fnB1mAQAhAx");
        storeIds.Add("achievement_hunt_2", "CggI7fnB1mAQAhAy");
        storeIds.Add("achievement_hunt_3", "CggI7fnB1mAQAhAz");
    }

    /// <summary>
    /// Both properties return null until the player is signed in.
    /// </summary>
    public string UserName {
        get { return IsLoggedIn ? PlayGamesPlatform.Instance.GetUserDisplayName() : null; }
    }

    public string UserId {
        get { return IsLoggedIn ? PlayGamesPlatform.Instance.GetUserId() : null; }
    }

    /// <summary>
    /// Achievements with no entry in storeIds are skipped. Progress is a 0 to 1 fraction scaled to
    /// a percentage: 0.25 is reported as 25. The null callback means the report results are not
    /// looked at.
    /// </summary>
    public void AchievementsPush(List<Achievement> DATA) {
        if (!isEnabled || !hasAchievements || !IsLoggedIn) return;
        foreach (Achievement a in DATA) {
            string id;
            if (!storeIds.TryGetValue(a.id, out id)) continue;
            PlayGamesPlatform.Instance.ReportProgress(id, a.Progress * 100f, null);
        }
    }

    public override bool IsConnected { get { return isEnabled; } }
    /// <summary>
    /// Connected only means enabled. Logged in also needs the platform's local user to be
    /// authenticated.
    /// </summary>
    public override bool IsLoggedIn { get { return IsConnected == true && PlayGamesPlatform.Instance.localUser.authenticated; } }
    public override void Connect() {
        Debug.Log("GoogleplayConnection.Connect " + isEnabled+","+ _authenticating);

        if (!isEnabled) return;
        // Repeated calls while a sign-in is pending are ignored until OnLogin clears the flag.
        if (_authenticating) return;

        _authenticating = true;
        PlayGamesPlatform.Instance.Authenticate(new Action<bool>(OnLogin));
    }
    public void ShowUI() {
        if (PlayGamesPlatform.Instance.localUser.authenticated) PlayGamesPlatform.Instance.ShowAchievementsUI();
    }
    public override void Logout() {
        Debug.Log("GoogleplayConnection.Logout "+_authenticating + ","+ PlayGamesPlatform.Instance.localUser.authenticated);
        // Nothing happens during a pending sign-in or when no one is signed in. Otherwise the user
        // is signed out and listeners are told through OnUpdate.
        if (_authenticating || !PlayGamesPlatform.Instance.localUser.authenticated) return;
        PlayGamesPlatform.Instance.SignOut();
        OnUpdate.Invoke();
    }
    private void OnLogin(bool SUCCESS) {
        Debug.Log("GoogleplayConnection.OnLogin " + SUCCESS);
        // Cleared before anything else, on success and failure alike, so Connect can be tried
        // again after a failed attempt.
        _authenticating = false;

        if (SUCCESS) {
            // The id is kept on the manager's own-connections record and saved before the friend
            // list is requested.
            manager.me.googleplayId = ((IUserProfile)PlayGamesPlatform.Instance.localUser).id;
            manager.SaveProgress();

            LoadFriends();
        } else {
            Debug.LogWarning("GoogleplayConnection.OnLogin: Authentication failed");
        }

        OnUpdate.Invoke();
    }

    private void LoadFriends() {
        // Only one friend request runs at a time, and only for a signed-in user.
        if (_loadingFriends || !PlayGamesPlatform.Instance.localUser.authenticated) return;

        _loadingFriends = true;
        PlayGamesPlatform.Instance.localUser.LoadFriends(new Action<bool>(OnLoadFriends));
    }
    private void OnLoadFriends(bool SUCCESS) {
        _loadingFriends = false;

        // A friend already known under this connection type and id is updated in place, and an
        // unknown one is added, so repeated loads do not create duplicates. Name and image are
        // overwritten on every load.
        foreach (IUserProfile u in PlayGamesPlatform.Instance.localUser.friends) {
            FriendConnection p = manager.GetFriend(ConnectionType.GOOGLEPLAY, u.id);

            if (p == null) {
                p = new FriendConnection() { connection = ConnectionType.GOOGLEPLAY, connectionId = u.id };
                manager.AddFriend(p);
            }
            p.name = u.userName;
            p.image = u.image;
        }

        // Progress is reloaded once the friend list has been merged.
        manager.LoadProgress();
    }
}

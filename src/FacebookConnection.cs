/*
 * Ties the Facebook SDK into the social layer and uses PlayFab as the fallback login. Init starts
 * the SDK, or reuses it if it is already running, and then goes to OnFacebookInit. From there, a
 * Facebook session goes to OnLogin, and no session, or an SDK that failed to start, goes to an
 * anonymous PlayFab connect. OnLogin loads friends who also use the app into the manager and links
 * the Facebook id to PlayFab. Listeners on OnUpdate are notified each time the init, login or
 * logout state may have changed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Facebook.Unity;
using Fabric.Crashlytics;

public class FacebookConnection : BaseConnection {

	#region Init

	public override void Init(SocialManager MANAGER) {
		base.Init(MANAGER);

		if (isEnabled == false) {
			return;
		}

		if (FB.IsInitialized == false) {
			// Initialize the Facebook SDK
			FB.Init(OnFacebookInit, OnHideUnity);
		} else {
			OnFacebookInit();
		}
	}

	public void OnFacebookInit() {
		// Listeners are notified before the login branch so the UI can show the SDK state even
		// when no login follows.
		OnUpdate.Invoke();

		if (FB.IsInitialized) {
			// Signal an app activation App Event
			FB.ActivateApp();

			// Continue with Facebook SDK
			if (FB.IsLoggedIn) {
				Log.log(this, "FB is logged in. OnLogin()");
				OnLogin(null);
			} else {
				Log.log(this, "FB not logged in. Connect playfab");
				ConnectPlayfab();
			}
		} else {
			Log.log(this, "FB not initialized. Connect playfab");
			ConnectPlayfab();
		}
	}

	private void ConnectPlayfab() {
		PlayfabConnection playfab = SocialManager.GetConnection<PlayfabConnection>();
		if (playfab != null) {
			playfab.Connect();
		}
	}

	private void OnHideUnity(bool isGameShown) {
		// The SDK reports false while its own overlay covers the game, so the time scale drops to
		// 0 and game time pauses until it reports true again.
		Time.timeScale = !isGameShown ? 0 : 1;
	}

	#endregion

	public string UserId {
		// Returns null when there is no Facebook session, so callers can store it without checking
		// login state first.
		get { return FB.IsLoggedIn ? AccessToken.CurrentAccessToken.UserId : null; }
	}

	public void InviteFriends() {
		AnalyticsManager.SendEvent("social_event", 
			new Dictionary<string, object>{
				{ "context",	"FB invite friends" }
			});

		Uri linkUrl = new Uri("https://fb.me/FACEBOOK_APP_LINK_ID");
		Uri imageUrl = new Uri("http://www.studio.example/web/wp-content/uploads/2016/05/Facebook_invite.png");
		FB.Mobile.AppInvite(linkUrl, imageUrl, OnInviteCallback);
	}

	private void OnInviteCallback(IAppInviteResult result) {

	}

	#region BaseConnection

	public override bool IsConnected {
		get { return isEnabled && FB.IsInitialized; }
	}

	public override bool IsLoggedIn {
		get { return IsConnected && FB.IsLoggedIn; }
	}

	/// <summary>
	/// Only acts while logged in. Logout ends the session and reconnects PlayFab anonymously.
	/// </summary>
	public void RefreshAccessToken() {
		if (IsLoggedIn == false) {
			return;
		}

		Logout();
	}

	public override void Connect() {
		// Connects to the Facebook App. The user may not be logged in, yet.
		if (isEnabled == false || FB.IsInitialized == false) {
			return;
		}

		// An existing session skips the permission prompt and goes straight to the shared OnLogin
		// path.
		if (FB.IsLoggedIn) {
			OnLogin(null);
		} else {
			FB.LogInWithReadPermissions((new List<string>{
					"public_profile",
					"email",
					"user_friends",
				}), OnLogin);
		}
	}

	public override void Logout() {
		if (FB.IsInitialized == false) {
			return;
		}
		if (FB.IsLoggedIn) {
			FB.LogOut();
		}

		// reconnect with playfab anonymously
		ConnectPlayfab();

		OnUpdate.Invoke();
	}

	/// <summary>
	/// Used both as the SDK login callback and directly with null, so it reads state from FB and
	/// AccessToken and ignores the result. Friends load first. PlayFab is contacted only when an
	/// access token exists, and the Facebook id is saved to progress only when that token has a
	/// user id.
	/// </summary>
	private void OnLogin(ILoginResult result) {
		OnUpdate.Invoke();
		if (FB.IsLoggedIn == false) {
			return;
		}

		LoadFacebookFriends();

		// link facebook connect to playfab
		if (AccessToken.CurrentAccessToken == null) {
			return;
		}
		ConnectPlayfab();

		if (AccessToken.CurrentAccessToken.UserId == null) {
			return;
		}
		manager.me.facebookId = AccessToken.CurrentAccessToken.UserId;
		manager.SaveProgress();
	}

	private void LoadFacebookFriends() {
		if (FB.IsInitialized == false || FB.IsLoggedIn == false) {
			return;
		}

		Dictionary<string, string> queryParams = new Dictionary<string, string>();
		// Asks for up to 10 friends who also use the app, with only their name and picture fields.
		queryParams.Add("fields", "context.fields(friends_using_app.limit(10){name,picture})");
		FB.API("/"+ FB.AppId, HttpMethod.GET, OnFacebookFriends, queryParams);
	}

	private void OnFacebookFriends(IGraphResult result) {
		// Cancelled, failed or empty responses return before any friend is touched, so the friend
		// list keeps its current contents.
		if (result == null || result.Cancelled || string.IsNullOrEmpty(result.Error) == false ||
			string.IsNullOrEmpty(result.RawResult)) {
			return;
		}

		// The friend list sits at context.friends_using_app.data. Each level is checked in turn,
		// and a missing or null level ends the parse.
		Dictionary<string, object> context = null, friends_using_app = null;
		List<object> data = null;
		if (result.ResultDictionary == null ||
			Utilities.TryGetValue(result.ResultDictionary, "context", out context) == false) {
			return;
		}
		if (context == null ||
			Utilities.TryGetValue(context, "friends_using_app", out friends_using_app) == false) {
			return;
		}
		if (friends_using_app == null ||
			Utilities.TryGetValue(friends_using_app, "data", out data) == false) {
			return;
		}
		if (data == null || data.Count == 0) {
			return;
		}

		try {
			// Each entry is cast to a dictionary. If that cast or any lookup throws, the catch
			// below logs the stack trace and returns, so the rest of the entries and LoadProgress
			// are skipped.
			foreach (Dictionary<string, object> entry in data) {
				if (entry == null) {
					continue;
				}
				string friendId;
				if (Utilities.TryGetValue(entry, "id", out friendId) == false) {
					continue;
				}

				// An existing friend with the same id is updated in place, so repeated callbacks
				// refresh entries instead of adding duplicates.
				FriendConnection friend = manager.GetFriend(ConnectionType.FACEBOOK, friendId);
				if (friend == null) {
					friend = new FriendConnection() {
						connection = ConnectionType.FACEBOOK,
						connectionId = friendId,
					};
					manager.AddFriend(friend);
				}

				if (Utilities.TryGetValue(entry, "name", out friend.name) == false) {
					friend.name = string.Empty;
				}

				// imageUrl is reset first. The chain below then sets it from picture.data.url only
				// when is_silhouette is false. A default silhouette therefore leaves it null, and
				// an empty url is set back to null.
				friend.imageUrl = null;
				Dictionary<string, object> picture, picture_data;
				bool is_silhouette;
				if (Utilities.TryGetValue(entry, "picture", out picture) &&
					picture != null &&
					Utilities.TryGetValue(picture, "data", out picture_data) &&
					picture_data != null &&
					Utilities.TryGetValue(picture_data, "is_silhouette", out is_silhouette) &&
					is_silhouette == false &&
					Utilities.TryGetValue(picture_data, "url", out friend.imageUrl) &&
					string.IsNullOrEmpty(friend.imageUrl)) {
					friend.imageUrl = null;
				}
			}
		} catch(Exception e) {
			Fabric.Crashlytics.Crashlytics.Log("Error in FacebookConnection: "+ e.StackTrace);
			return;
		}

		// load caches
		manager.LoadProgress();
	}

	#endregion
}

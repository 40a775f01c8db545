// Stand-in for Google Play Games (GooglePlayGames, GooglePlayGames.BasicApi): signs in the one local player, who has no friends; achievement reports succeed locally.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi
{
	public class PlayGamesClientConfiguration
	{
		public class Builder
		{
			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration();
			}
		}
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		static PlayGamesPlatform instance;

		readonly StandInLocalUser user = new StandInLocalUser();

		public static PlayGamesPlatform Instance {
			get {
				if (instance == null) {
					instance = new PlayGamesPlatform();
				}
				return instance;
			}
		}

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
			instance = new PlayGamesPlatform();
		}

		public static PlayGamesPlatform Activate()
		{
			return Instance;
		}

		public ILocalUser localUser { get { return user; } }

		public void Authenticate(Action<bool> callback)
		{
			Authenticate(callback, false);
		}

		/// <summary>
		/// Sign-in always succeeds here and the silent flag is ignored, whereas Play Games itself
		/// can fail and report false to the callback.
		/// </summary>
		public void Authenticate(Action<bool> callback, bool silent)
		{
			user.authenticated = true;
			if (callback != null) {
				callback(true);
			}
		}

		public string GetUserDisplayName()
		{
			return user.userName;
		}

		public string GetUserId()
		{
			return user.id;
		}

		public void ReportProgress(string achievementId, double percent, Action<bool> callback)
		{
			Debug.Log("PlayGamesPlatform: progress " + achievementId + " " + percent);
			if (callback != null) {
				callback(user.authenticated);
			}
		}

		public void ShowAchievementsUI()
		{
			Debug.Log("PlayGamesPlatform: achievements UI");
		}

		public void SignOut()
		{
			user.authenticated = false;
		}
	}
}

// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms (ILocalUser, IUserProfile, GameCenter): one local player with no friends.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string id { get; }
		string userName { get; }
		Texture2D image { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
		IUserProfile[] friends { get; }
		void LoadFriends(Action<bool> callback);
	}

	/// <summary>The one local player of the sign-in stand-ins: no picture, no friends.</summary>
	public class StandInLocalUser : ILocalUser
	{
		public const string LocalId = "local_player";
		public const string LocalName = "Player";

		public string id { get { return LocalId; } }
		public string userName { get { return LocalName; } }
		public Texture2D image { get { return null; } }
		public bool authenticated { get; internal set; }
		public IUserProfile[] friends { get; private set; }

		public StandInLocalUser()
		{
			friends = new IUserProfile[0];
		}

		public void LoadFriends(Action<bool> callback)
		{
			if (callback != null) {
				callback(authenticated);
			}
		}
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	public static class GameCenterPlatform
	{
		public static void ShowDefaultAchievementCompletionBanner(bool value)
		{
		}
	}
}

namespace UnityEngine
{
	using UnityEngine.SocialPlatforms;

	/// <summary>The platform's social API: the local player, achievements UI (nothing to show here).</summary>
	public static class Social
	{
		static readonly StandInLocalUser user = new StandInLocalUser();

		public static ILocalUser localUser { get { return user; } }

		public static void ShowAchievementsUI()
		{
			Debug.Log("Social: achievements UI");
		}
	}
}

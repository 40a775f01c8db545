// Stand-in for the Facebook SDK (Facebook.Unity): one local player whose friends (who use the app) are listed in
// persistentDataPath/facebook/friends.txt, a friend a line: the id, a space, the name; invites answered cancelled;
// Graph calls answer with the player's id and name and those friends.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Facebook.Unity
{
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE,
	}

	public interface IResult
	{
		string Error { get; }
		IDictionary<string, object> ResultDictionary { get; }
		string RawResult { get; }
		bool Cancelled { get; }
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IGraphResult : IResult
	{
	}

	public interface IAppInviteResult : IResult
	{
	}

	class Result : ILoginResult, IGraphResult, IAppInviteResult
	{
		public string Error { get; private set; }
		public IDictionary<string, object> ResultDictionary { get; private set; }
		public string RawResult { get; private set; }
		public bool Cancelled { get; private set; }

		public Result(Dictionary<string, object> data, bool cancelled, string error = null)
		{
			ResultDictionary = data;
			RawResult = data == null ? null : MiniJSON.Json.Serialize(data);
			Cancelled = cancelled;
			Error = error;
		}
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }

		internal AccessToken(string tokenString, string userId)
		{
			TokenString = tokenString;
			UserId = userId;
		}
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }
		public static string AppId { get { return "0"; } }

		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
		{
			IsInitialized = true;
			if (onInitComplete != null) {
				onInitComplete();
			}
		}

		public static void ActivateApp()
		{
		}

		/// <summary>Signs the local player in with a fresh token; the callback gets the login data.</summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			AccessToken.CurrentAccessToken = new AccessToken(Guid.NewGuid().ToString("N"), StandInLocalUser.LocalId);
			if (callback != null) {
				callback(new Result(new Dictionary<string, object> {
					{ "user_id", AccessToken.CurrentAccessToken.UserId },
					{ "access_token", AccessToken.CurrentAccessToken.TokenString },
					{ "granted_permissions", new List<object>(permissions) },
				}, false));
			}
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		/// <summary>
		/// Answers with the local player's id and name and the friends of the friend file (none without it);
		/// an error when nobody is signed in.
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData)
		{
			if (callback == null) {
				return;
			}
			if (!IsLoggedIn) {
				callback(new Result(null, false, "No access token"));
				return;
			}
			Dictionary<string, object> friends = new Dictionary<string, object> { { "data", Friends() } };
			callback(new Result(new Dictionary<string, object> {
				{ "id", StandInLocalUser.LocalId },
				{ "name", StandInLocalUser.LocalName },
				{ "friends", friends },
				{ "context", new Dictionary<string, object> { { "friends_using_app", friends } } },
			}, false));
		}

		/// <summary>The friend file's friends, each an id and a name.</summary>
		static List<object> Friends()
		{
			List<object> friends = new List<object>();
			string file = Path.Combine(Application.persistentDataPath, "facebook", "friends.txt");
			if (!File.Exists(file)) {
				return friends;
			}
			foreach (string line in File.ReadAllLines(file)) {
				string[] parts = line.Trim().Split(new[] { ' ' }, 2);
				if (parts[0].Length > 0) {
					friends.Add(new Dictionary<string, object> { { "id", parts[0] }, { "name", parts.Length > 1 ? parts[1].Trim() : "" } });
				}
			}
			return friends;
		}

		public static class Mobile
		{
			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl, FacebookDelegate<IAppInviteResult> callback)
			{
				if (callback != null) {
					callback(new Result(new Dictionary<string, object> { { "cancelled", true } }, true));
				}
			}
		}
	}

	public static class Utilities
	{
		/// <summary>True and the value when the key is present and holds a T.</summary>
		public static bool TryGetValue<T>(IDictionary<string, object> dictionary, string key, out T value)
		{
			object obj;
			if (dictionary != null && dictionary.TryGetValue(key, out obj) && obj is T) {
				value = (T)obj;
				return true;
			}
			value = default(T);
			return false;
		}
	}
}

// Stand-in for the PlayFab client SDK (PlayFab): a local server whose calls answer on the next frame; data under persistentDataPath/playfab/, title data from Resources "server/title_data" with the keys of persistentDataPath/playfab/title_data.json over it.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using PlayFab.ClientModels;

namespace PlayFab
{
	public static class PlayFabSettings
	{
		public static string TitleId;
	}

	public enum PlayFabErrorCode
	{
		InvalidFacebookToken,
		LinkedDeviceAlreadyClaimed,
		ItemNotFound,
	}

	public class PlayFabError
	{
		public PlayFabErrorCode Error;
		public string ErrorMessage;

		public override string ToString()
		{
			return Error + ": " + ErrorMessage;
		}
	}

	public static class PlayFabClientAPI
	{
		public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Answer(resultCallback, new LoginResult { PlayFabId = LocalServer.PlayerId() });
		}

		public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			if (string.IsNullOrEmpty(request.AccessToken)) {
				Fail(errorCallback, PlayFabErrorCode.InvalidFacebookToken, "No Facebook access token");
				return;
			}
			Answer(resultCallback, new LoginResult { PlayFabId = LocalServer.PlayerId() });
		}

		/// <summary>There is one local account, so a link or unlink always succeeds.</summary>
		public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			if (string.IsNullOrEmpty(request.AccessToken)) {
				Fail(errorCallback, PlayFabErrorCode.InvalidFacebookToken, "No Facebook access token");
				return;
			}
			Answer(resultCallback, new LinkFacebookAccountResult());
		}

		public static void UnlinkCustomID(UnlinkCustomIDRequest request, Action<UnlinkCustomIDResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Answer(resultCallback, new UnlinkCustomIDResult());
		}

		public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Answer(resultCallback, new GetTitleDataResult { Data = LocalServer.TitleData() });
		}

		public static void GetUserInventory(GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Answer(resultCallback, new GetUserInventoryResult { Inventory = LocalServer.Inventory() });
		}

		public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Answer(resultCallback, new GetCatalogItemsResult { Catalog = LocalServer.Catalog() });
		}

		/// <summary>Uses up an inventory item; an error when the player holds no such item.</summary>
		public static void ConsumeItem(ConsumeItemRequest request, Action<ConsumeItemResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			if (!LocalServer.Consume(request.ItemInstanceId)) {
				Fail(errorCallback, PlayFabErrorCode.ItemNotFound, "No item instance " + request.ItemInstanceId);
				return;
			}
			Answer(resultCallback, new ConsumeItemResult());
		}

		/// <summary>Sets the given keys (a null value removes its key) and removes KeysToRemove.</summary>
		public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Dictionary<string, string> data = LocalServer.Read<Dictionary<string, string>>(LocalServer.UserDataFile);
			if (request.Data != null) {
				foreach (KeyValuePair<string, string> kv in request.Data) {
					if (kv.Value == null) {
						data.Remove(kv.Key);
					} else {
						data[kv.Key] = kv.Value;
					}
				}
			}
			if (request.KeysToRemove != null) {
				foreach (string key in request.KeysToRemove) {
					data.Remove(key);
				}
			}
			LocalServer.Write(LocalServer.UserDataFile, data);
			Answer(resultCallback, new UpdateUserDataResult());
		}

		/// <summary>The stored records of the given keys (all when Keys is null); missing keys are left out.</summary>
		public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Dictionary<string, string> data = LocalServer.Read<Dictionary<string, string>>(LocalServer.UserDataFile);
			Dictionary<string, UserDataRecord> records = new Dictionary<string, UserDataRecord>();
			foreach (KeyValuePair<string, string> kv in data) {
				if (request.Keys == null || request.Keys.Contains(kv.Key)) {
					records[kv.Key] = new UserDataRecord { Value = kv.Value };
				}
			}
			Answer(resultCallback, new GetUserDataResult { Data = records });
		}

		public static void GetTime(GetTimeRequest request, Action<GetTimeResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Answer(resultCallback, new GetTimeResult { Time = DateTime.UtcNow });
		}

		// Callbacks queued with the frame they were queued in; each runs on a later frame, as a server's answer does.
		static readonly List<KeyValuePair<int, Action>> due = new List<KeyValuePair<int, Action>>();

		static void Answer<T>(Action<T> callback, T result)
		{
			if (callback != null) {
				Later(() => callback(result));
			}
		}

		static void Fail(Action<PlayFabError> callback, PlayFabErrorCode code, string message)
		{
			if (callback != null) {
				PlayFabError error = new PlayFabError { Error = code, ErrorMessage = message };
				Later(() => callback(error));
			}
		}

		static void Later(Action action)
		{
			Engine.OnFrame -= RunDue;
			Engine.OnFrame += RunDue;
			due.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
		}

		static void RunDue()
		{
			int now = Time.frameCount;
			List<KeyValuePair<int, Action>> ready = due.FindAll(c => c.Key < now);
			due.RemoveAll(c => c.Key < now);
			foreach (KeyValuePair<int, Action> c in ready) {
				try {
					c.Value();
				} catch (Exception e) {
					Debug.LogException(e);
				}
			}
		}
	}

	/// <summary>
	/// The local server's state. Title data: the settings file, a JSON object of key -> string (a non-string value
	/// is served as its JSON text). Its optional "catalog" key holds a JSON array of {"ItemId", "DisplayName",
	/// "CustomData"}. The player's inventory is local data: inventory.json, a JSON array of the ItemIds granted to the
	/// player, each one use (a run or a test puts a granted item there); items whose
	/// CustomData grants a store product ("iap") are not served, since only the store may sell those.
	/// </summary>
	static class LocalServer
	{
		public const string UserDataFile = "user_data.json";
		const string InventoryFile = "inventory.json";
		const string ConsumedFile = "consumed.json";
		const string PlayerIdFile = "player_id.json";
		const string TitleDataFile = "title_data.json";

		static string Folder {
			get { return Path.Combine(Application.persistentDataPath, "playfab"); }
		}

		public static T Read<T>(string name) where T : new()
		{
			string path = Path.Combine(Folder, name);
			if (!File.Exists(path)) {
				return new T();
			}
			T value = JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
			return value != null ? value : new T();
		}

		public static void Write(string name, object value)
		{
			Directory.CreateDirectory(Folder);
			File.WriteAllText(Path.Combine(Folder, name), JsonConvert.SerializeObject(value));
		}

		/// <summary>The local player's id, made once (16 hex digits) and then kept.</summary>
		public static string PlayerId()
		{
			Dictionary<string, string> player = Read<Dictionary<string, string>>(PlayerIdFile);
			string id;
			if (!player.TryGetValue("PlayFabId", out id)) {
				id = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
				player["PlayFabId"] = id;
				Write(PlayerIdFile, player);
			}
			return id;
		}

		/// <summary>The bundled settings file, then the keys of the operator's title_data.json in the folder over them.</summary>
		public static Dictionary<string, string> TitleData()
		{
			Dictionary<string, string> data = new Dictionary<string, string>();
			TextAsset asset = Resources.Load<TextAsset>("server/title_data");
			string path = Path.Combine(Folder, TitleDataFile);
			foreach (string text in new[] { asset != null ? asset.text : null, File.Exists(path) ? File.ReadAllText(path) : null }) {
				if (string.IsNullOrEmpty(text)) {
					continue;
				}
				foreach (KeyValuePair<string, JToken> kv in JObject.Parse(text)) {
					data[kv.Key] = kv.Value.Type == JTokenType.String ? (string)kv.Value : kv.Value.ToString(Formatting.None);
				}
			}
			return data;
		}

		static JArray TitleArray(string key)
		{
			string json;
			return TitleData().TryGetValue(key, out json) ? JArray.Parse(json) : new JArray();
		}

		static bool SellsProduct(JToken item)
		{
			Dictionary<string, object> data = MiniJSON.Json.Deserialize((string)item["CustomData"]) as Dictionary<string, object>;
			return data != null && data.ContainsKey("iap");
		}

		public static List<CatalogItem> Catalog()
		{
			List<CatalogItem> catalog = new List<CatalogItem>();
			foreach (JToken item in TitleArray("catalog")) {
				if (!SellsProduct(item)) {
					catalog.Add(new CatalogItem { ItemId = (string)item["ItemId"], CustomData = (string)item["CustomData"] });
				}
			}
			return catalog;
		}

		/// <summary>The held items not yet used up; instance ids are "ItemId#n" by place in the list.</summary>
		public static List<ItemInstance> Inventory()
		{
			Dictionary<string, JToken> catalog = new Dictionary<string, JToken>();
			foreach (JToken item in TitleArray("catalog")) {
				if (!SellsProduct(item)) {
					catalog[(string)item["ItemId"]] = item;
				}
			}
			List<string> consumed = Read<List<string>>(ConsumedFile);
			List<ItemInstance> inventory = new List<ItemInstance>();
			List<string> held = Read<List<string>>(InventoryFile);
			for (int i = 0; i < held.Count; i++) {
				string itemId = held[i];
				string instanceId = itemId + "#" + i;
				JToken entry;
				if (!catalog.TryGetValue(itemId, out entry) || consumed.Contains(instanceId)) {
					continue;
				}
				inventory.Add(new ItemInstance { ItemId = itemId, ItemInstanceId = instanceId, DisplayName = (string)entry["DisplayName"] });
			}
			return inventory;
		}

		public static bool Consume(string instanceId)
		{
			if (!Inventory().Exists(item => item.ItemInstanceId == instanceId)) {
				return false;
			}
			List<string> consumed = Read<List<string>>(ConsumedFile);
			consumed.Add(instanceId);
			Write(ConsumedFile, consumed);
			return true;
		}
	}
}

// Stand-in for the Kongregate mobile SDK (KongregateAPI, Kongregate.Json): one signed-in local player with no friends; analytics logged; receipts valid only for store-approved purchases.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SocialPlatforms;

namespace Kongregate
{
	/// <summary>JSON as MiniJSON parses and writes it.</summary>
	public static class Json
	{
		public static object Deserialize(string json)
		{
			return MiniJSON.Json.Deserialize(json);
		}
	}

	public class AnalyticsServices
	{
		readonly string sessionId = Guid.NewGuid().ToString("N");

		public void AddEvent(string name, Dictionary<string, object> data)
		{
			Debug.Log("[Kongregate] event " + name + " " + MiniJSON.Json.Serialize(data));
		}

		public void UpdateCommonProps()
		{
		}

		public void SetCommonPropsCallback(Func<Dictionary<string, object>> callback)
		{
		}

		public void StartPurchase(string productId, int quantity, object data)
		{
			Debug.Log("[Kongregate] start purchase " + productId + " x" + quantity);
		}

		public void FinishPurchase(string result, string transactionId, object data)
		{
			FinishPurchase(result, transactionId, data, null);
		}

		public void FinishPurchase(string result, string transactionId, object data, string signature)
		{
			Debug.Log("[Kongregate] finish purchase " + result + " " + transactionId);
		}

		public void SetSwrveButtonListener(string gameObjectName, string methodName)
		{
		}

		/// <summary>player_id and session_id; null for other names.</summary>
		public string GetAutoStringProperty(string name)
		{
			switch (name) {
				case "player_id": return StandInLocalUser.LocalId;
				case "session_id": return sessionId;
				default: return null;
			}
		}
	}

	/// <summary>
	/// Receipt verification: a Google receipt is VALID only when its orderId is a transaction that the stand-in
	/// store approved (StandInStore.ApprovePurchase); otherwise INVALID.
	/// </summary>
	public class MtxServices
	{
		readonly Dictionary<string, string> status = new Dictionary<string, string>();
		internal KongregateAPI api;

		public void VerifyTransactionId(string transactionId)
		{
			status[transactionId] = StandInStore.IsApproved(transactionId) ? "VALID" : "INVALID";
			api.Send("KONG_API_EVENT_RECEIPT_VERIFICATION_COMPLETED");
		}

		public void VerifyGoogleReceipt(string receiptJson, string signature)
		{
			Dictionary<string, object> receipt = Json.Deserialize(receiptJson) as Dictionary<string, object>;
			object orderId;
			if (receipt != null && receipt.TryGetValue("orderId", out orderId) && orderId is string) {
				VerifyTransactionId((string)orderId);
			}
		}

		public string ReceiptVerificationStatus(string transactionId)
		{
			string result;
			return status.TryGetValue(transactionId, out result) ? result : "INVALID";
		}
	}

	public class MobileServices
	{
		public void OpenKongregateWindow()
		{
			OpenKongregateWindow(null);
		}

		public void OpenKongregateWindow(string target)
		{
			Debug.Log("[Kongregate] window " + (target ?? "home"));
		}

		public void ButtonSetNativeRendering(bool value)
		{
		}

		/// <summary>The deep link the game was opened with: none.</summary>
		public string GetOpenURL()
		{
			return null;
		}
	}

	public class UserServices
	{
		public bool IsGuest()
		{
			return false;
		}

		public long GetUserId()
		{
			return 0L;
		}

		public string GetGameAuthToken()
		{
			return "local";
		}
	}
}

public class KongregateAPI
{
	public static class Settings
	{
		public static bool WebEnabled;
		public static bool Debug;
		public static bool ButtonCalcScreenCoordinates;
		public static int SwrveAppId;
		public static string SwrveApiKey;
		public static Dictionary<string, object> SwrveConfig;
		public static string AdjustAppToken;
		public static Dictionary<string, object> AdjustEventTokenMap;
		public static string AdjustEnvironment;
	}

	static KongregateAPI instance;

	Action<string, string> listener;

	public Kongregate.AnalyticsServices Analytics { get; private set; }
	public Kongregate.MtxServices Mtx { get; private set; }
	public Kongregate.MobileServices Mobile { get; private set; }
	public Kongregate.UserServices Services { get; private set; }

	KongregateAPI()
	{
		Analytics = new Kongregate.AnalyticsServices();
		Mtx = new Kongregate.MtxServices { api = this };
		Mobile = new Kongregate.MobileServices();
		Services = new Kongregate.UserServices();
	}

	public static KongregateAPI Initialize(long gameId, string apiKey)
	{
		if (instance == null) {
			instance = new KongregateAPI();
		}
		return instance;
	}

	public static KongregateAPI GetAPI()
	{
		return instance;
	}

	/// <summary>
	/// Registers the SDK's event listener; the SDK is ready and the local player signed in at once, so the
	/// ready and login events follow right away.
	/// </summary>
	public void SetEventBundleListener(GameObject target, Action<string, string> callback)
	{
		listener = callback;
		Send("KONG_API_EVENT_READY");
		Send("KONG_API_EVENT_LOGIN_COMPLETE");
	}

	internal void Send(string eventName)
	{
		if (listener != null) {
			listener(eventName, "{}");
		}
	}

	public void MessageReceived(string eventName)
	{
	}
}

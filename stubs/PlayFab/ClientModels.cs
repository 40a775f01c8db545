// Stand-in for PlayFab.ClientModels (the PlayFab client SDK's request and result records), as the game's calls use them.
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	public class LoginWithCustomIDRequest
	{
		public string TitleId;
		public bool CreateAccount;
		public string CustomId;
	}

	public class LoginWithFacebookRequest
	{
		public string TitleId;
		public bool CreateAccount;
		public string AccessToken;
	}

	/// <summary>
	/// Holds only PlayFabId here; the SDK's LoginResult also carries the SessionTicket and other
	/// login details.
	/// </summary>
	public class LoginResult
	{
		public string PlayFabId;
	}

	public class LinkFacebookAccountRequest
	{
		public string AccessToken;
	}

	public class LinkFacebookAccountResult
	{
	}

	public class UnlinkCustomIDRequest
	{
		public string CustomId;
	}

	public class UnlinkCustomIDResult
	{
	}

	public class GetTitleDataRequest
	{
	}

	public class GetTitleDataResult
	{
		public Dictionary<string, string> Data;
	}

	public class GetUserInventoryRequest
	{
	}

	public class GetUserInventoryResult
	{
		public List<ItemInstance> Inventory;
	}

	public class ItemInstance
	{
		public string ItemId;
		public string ItemInstanceId;
		public string DisplayName;
	}

	public class GetCatalogItemsRequest
	{
	}

	public class GetCatalogItemsResult
	{
		public List<CatalogItem> Catalog;
	}

	public class CatalogItem
	{
		public string ItemId;
		public string CustomData;
	}

	public class ConsumeItemRequest
	{
		public string ItemInstanceId;
		public int ConsumeCount;
	}

	/// <summary>
	/// Empty here; the SDK's result also gives the ItemInstanceId and RemainingUses.
	/// </summary>
	public class ConsumeItemResult
	{
	}

	public class UpdateUserDataRequest
	{
		public Dictionary<string, string> Data;
		public List<string> KeysToRemove;
	}

	public class UpdateUserDataResult
	{
	}

	public class GetUserDataRequest
	{
		public List<string> Keys;
	}

	public class GetUserDataResult
	{
		public Dictionary<string, UserDataRecord> Data;
	}

	public class UserDataRecord
	{
		public string Value;
	}

	public class GetTimeRequest
	{
	}

	public class GetTimeResult
	{
		public DateTime Time;
	}
}

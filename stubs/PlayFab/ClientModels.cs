// Stand-in for the PlayFab SDK's client models (PlayFab.ClientModels): the request and result shapes of the
// calls the game's backend client makes, answered by the local backend stand-in (PlayFabClientAPI.cs).
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	public enum Region { USCentral, USEast, EUWest, Singapore, Japan, Brazil, Australia }

	public enum MatchmakeStatus { Complete, Waiting, GameNotFound, NoAvailableSlots, SessionClosed }

	public class GetPlayerCombinedInfoRequestParams
	{
		public bool GetUserAccountInfo, GetTitleData, GetUserData, GetUserInventory, GetUserVirtualCurrency, GetPlayerProfile;
	}

	public class GetPlayerCombinedInfoResultPayload
	{
		public UserAccountInfo AccountInfo;
		public Dictionary<string, string> TitleData;
		public Dictionary<string, UserDataRecord> UserData;
		public List<ItemInstance> UserInventory;
		public Dictionary<string, int> UserVirtualCurrency;
		public PlayerProfileModel PlayerProfile;
	}

	public class UserAccountInfo
	{
		public string PlayFabId;
		public UserTitleInfo TitleInfo;
		public UserAndroidDeviceInfo AndroidDeviceInfo;
		public UserGoogleInfo GoogleInfo;
	}

	public class UserTitleInfo { public string DisplayName; }
	public class UserAndroidDeviceInfo { public string AndroidDeviceId; }
	public class UserGoogleInfo { public string GoogleId; }
	/// <summary>
	/// Only the value and its update time are kept here; the SDK's UserDataRecord also carries a
	/// Permission field, which this stub lacks.
	/// </summary>
	public class UserDataRecord { public string Value; public DateTime LastUpdated; }

	/// <summary>
	/// Only five fields are kept; the SDK's ItemInstance also has fields such as CatalogVersion and
	/// Expiration, which code built against this stub cannot read.
	/// </summary>
	public class ItemInstance
	{
		public string ItemId;
		public string ItemInstanceId;
		public string ItemClass;
		public int? RemainingUses;
		public Dictionary<string, string> CustomData;
	}

	public class PlayerProfileModel
	{
		public string PlayerId;
		public string DisplayName;
		public List<MembershipModel> Memberships;
	}

	public class MembershipModel { public string MembershipId; public DateTime MembershipExpiration; }

	public class LoginWithAndroidDeviceIDRequest
	{
		public string AndroidDeviceId;
		public bool? CreateAccount;
		public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
	}

	public class LoginWithGoogleAccountRequest
	{
		public string ServerAuthCode;
		public bool? CreateAccount;
		public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
	}

	/// <summary>
	/// The result classes here derive from nothing, while the SDK's result classes inherit
	/// PlayFabResultCommon and its Request and CustomData fields, so any code that reads those
	/// fields builds only against the SDK.
	/// </summary>
	public class LoginResult
	{
		public string PlayFabId;
		public bool NewlyCreated;
		public string SessionTicket;
		public GetPlayerCombinedInfoResultPayload InfoResultPayload;
	}

	public class LinkAndroidDeviceIDRequest { public string AndroidDeviceId; public bool? ForceLink; }
	public class LinkAndroidDeviceIDResult { }
	public class LinkGoogleAccountRequest { public string ServerAuthCode; public bool? ForceLink; }
	public class LinkGoogleAccountResult { }

	public class GetPlayFabIDsFromGoogleIDsRequest { public List<string> GoogleIDs; }
	public class GetPlayFabIDsFromGoogleIDsResult { public List<GooglePlayFabIdPair> Data; }
	public class GooglePlayFabIdPair { public string GoogleId; public string PlayFabId; }

	public class MatchmakeRequest
	{
		public string BuildVersion;
		public Region? Region;
		public string GameMode;
		public string LobbyId;
	}

	public class MatchmakeResult
	{
		public string LobbyID;
		public string Ticket;
		public string ServerIPV4Address;
		public string ServerIPV6Address;
		public string ServerPublicDNSName;
		public int? ServerPort;
		public int? PollWaitTimeMS;
		public MatchmakeStatus? Status;
	}

	public class CurrentGamesRequest
	{
		public string BuildVersion;
		public string GameMode;
		public Region? Region;
		/// <summary>Only games carrying every one of these tag values are listed.</summary>
		public Dictionary<string, string> TagFilter;
	}

	public class CurrentGamesResult
	{
		public List<GameInfo> Games;
		public int GameCount;
		public int PlayerCount;
	}

	public class GameInfo
	{
		public string LobbyID;
		public string BuildVersion;
		public string GameMode;
		public Region? Region;
		public Dictionary<string, string> Tags;
		public string ServerIPV4Address;
		public string ServerIPV6Address;
		public string ServerPublicDNSName;
		public int? ServerPort;
		public int? MaxPlayers;
		public List<string> PlayerUserIds;
	}

	public class UpdateUserTitleDisplayNameRequest { public string DisplayName; }
	public class UpdateUserTitleDisplayNameResult { public string DisplayName; }

	public class GetFriendsListRequest { }
	public class GetFriendsListResult { public List<FriendInfo> Friends; }
	public class FriendInfo { public string FriendPlayFabId; public string TitleDisplayName; public List<string> Tags; }

	public class GetPhotonAuthenticationTokenRequest { public string PhotonApplicationId; }
	public class GetPhotonAuthenticationTokenResult { public string PhotonCustomAuthenticationToken; }

	public class GetTitleNewsRequest { public int? Count; }
	public class GetTitleNewsResult { public List<TitleNewsItem> News; }
	public class TitleNewsItem { public string NewsId; public string Title; public string Body; public DateTime Timestamp; }

	public class GetStoreItemsRequest { public string StoreId; }
	public class GetStoreItemsResult { public string StoreId; public List<StoreItem> Store; }
	public class StoreItem { public string ItemId; public Dictionary<string, uint> VirtualCurrencyPrices; public object CustomData; }

	public class PurchaseItemRequest { public string ItemId; public string StoreId; public string VirtualCurrency; public int Price; }
	public class PurchaseItemResult { public List<ItemInstance> Items; }

	public class ConsumeItemRequest { public string ItemInstanceId; public int ConsumeCount; }
	public class ConsumeItemResult { public string ItemInstanceId; public int RemainingUses; }

	public class GetUserInventoryRequest { }
	public class GetUserInventoryResult { public List<ItemInstance> Inventory; public Dictionary<string, int> VirtualCurrency; }

	public class GetPlayerProfileRequest { public string PlayFabId; }
	public class GetPlayerProfileResult { public PlayerProfileModel PlayerProfile; }

	public class ValidateGooglePlayPurchaseRequest { public string ReceiptJson; public string Signature; public string CurrencyCode; public uint? PurchasePrice; }
	public class ValidateGooglePlayPurchaseResult { }

	public class GetLeaderboardRequest { public string StatisticName; public int StartPosition; public int? MaxResultsCount; }
	public class GetLeaderboardResult { public List<PlayerLeaderboardEntry> Leaderboard; public DateTime? NextReset; public int Version; }
	public class PlayerLeaderboardEntry { public string PlayFabId; public string DisplayName; public int Position; public int StatValue; }

	public class ExecuteCloudScriptRequest { public string FunctionName; public object FunctionParameter; }
	public class ExecuteCloudScriptResult { public string FunctionName; public object FunctionResult; public ScriptExecutionError Error; }
	public class ScriptExecutionError { public string Error; public string Message; }

	public class AndroidDevicePushNotificationRegistrationRequest
	{
		public string DeviceToken;
		public bool? SendPushNotificationConfirmation;
		public string ConfirmationMessage;
	}
	public class AndroidDevicePushNotificationRegistrationResult { }
}

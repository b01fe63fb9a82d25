using System;
using System.Collections.Generic;
using Game.TankComponents.Progression;
using Tank = Game.TankComponents.Settings.Tank;

namespace BackendPlatform.ClientModels
{
	/// <summary>
	/// Every backend answer; error is set when the call failed, with the backend's text in errorMessage.
	/// </summary>
	public class BackendResult
	{
		public bool error;
		public string errorMessage;
	}

	public class PlayerInventory
	{
		public List<InventoryItem> items = new List<InventoryItem>();
		/// <summary>
		/// Balance by currency code: "CN" coins, "GM" gems.
		/// </summary>
		public Dictionary<string, int> virtualCurrency = new Dictionary<string, int>();
	}

	public class InventoryItem
	{
		public string itemId;
		public string itemInstanceId;
		/// <summary>
		/// For tanks, every copy owned.
		/// </summary>
		public int? remainingUses;
		public Dictionary<string, string> customData;
	}

	public class PlayerMembership
	{
		public string membershipId;
	}

	public class ClientLoginResult : BackendResult
	{
		/// <summary>
		/// Set with error when no account was found and none was to be created.
		/// </summary>
		public bool noAccount;
		public bool linkedWithDevice;
		public bool linkedWithGooglePlayGames;
		public string playerId;
		public string displayName;
		public Dictionary<string, string> titleData = new Dictionary<string, string>();
		public Dictionary<string, string> playerData = new Dictionary<string, string>();
		public PlayerInventory inventory = new PlayerInventory();
		public List<PlayerMembership> memberships = new List<PlayerMembership>();
	}

	public class ClientMatchmakeResult : BackendResult
	{
		public bool serverAvailable;
		public int pollWaitTimeMS;
		public string lobbyId;
		public string serverTicket;
		public string serverIPV4Address;
		public string serverIPV6Address;
		public string serverDNSAddress;
		public int serverPort;
	}

	public class MatchmadeLobby
	{
		public string lobbyId;
		public int players;
	}

	/// <summary>
	/// Read from the "MatchmakingSettings" title data.
	/// </summary>
	public class MatchmakingSettings
	{
		public int maxPlayersPerServer;
		public int minPreferredPlayersPerServer;
		public int maxPreferredPlayersPerServer;
		public int availablePlayersPaddingPerServer;
		public int maxAttemptedMatches;
		public int maxJoinAttempts;
	}

	public class UpdatePlayerDisplayNameResult : BackendResult
	{
		public string displayName;
	}

	public class GetIdsForGooglePlayIdsResult : BackendResult
	{
		/// <summary>
		/// Google Play id to player id, for the ids that have an account.
		/// </summary>
		public Dictionary<string, string> playerIds = new Dictionary<string, string>();
	}

	public class GetPlayerFriendsListResultFriend
	{
		public string playerId;
		public string displayName;
		/// <summary>
		/// "requester", "requestee" or "confirmed".
		/// </summary>
		public List<string> tags;
	}

	public class GetPlayerFriendsListResult : BackendResult
	{
		public List<GetPlayerFriendsListResultFriend> friends = new List<GetPlayerFriendsListResultFriend>();
	}

	public class FriendRequestResult : BackendResult
	{
	}

	public class GetTitleNewsResult : BackendResult
	{
		public string title;
		public string body;
	}

	public class GetStoreItemsResultItem
	{
		public string itemId;
		/// <summary>
		/// The item's custom data; ToString gives its JSON.
		/// </summary>
		public object customData;
		public Dictionary<string, uint> virtualCurrencyPrices = new Dictionary<string, uint>();
	}

	public class GetStoreItemsResult : BackendResult
	{
		public List<GetStoreItemsResultItem> items = new List<GetStoreItemsResultItem>();
	}

	public class PurchaseItemResult : BackendResult
	{
		public string itemId;
	}

	public class ConsumeItemResult : BackendResult
	{
		public int remainingUses;
	}

	public class GetPlayerInventoryResult : BackendResult
	{
		public PlayerInventory inventory = new PlayerInventory();
	}

	public class GetPlayerProfileResult : BackendResult
	{
		public List<PlayerMembership> memberships = new List<PlayerMembership>();
	}

	public class ValidatePurchaseResult : BackendResult
	{
		public bool alreadyPurchased;
		public UnityEngine.Purchasing.Product purchasedProduct;
	}

	public class PlayerLeaderboardEntryItem
	{
		public string displayName;
		public string playerId;
		public int position;
		public int statValue;
	}

	public class GetPlayerLeaderboardResult : BackendResult
	{
		public string leaderboardName;
		public DateTime nextReset;
		public List<PlayerLeaderboardEntryItem> players = new List<PlayerLeaderboardEntryItem>();
	}

	public class UpgradeTankResult : BackendResult
	{
		public Tank tank;
		public int newUpgradeLevel;
		/// <summary>
		/// Every copy left, the upgraded tank included.
		/// </summary>
		public int newTankCount;
		public int newCoinCount;
		public int newXP;
	}

	public class OpenChestResultTank
	{
		public Tank tank;
		public int amount;
	}

	public class OpenChestResultChestContents
	{
		public int coins;
		public int gems;
		public List<OpenChestResultTank> tanks = new List<OpenChestResultTank>();
	}

	public class UnlockChestResult : BackendResult
	{
		public string chestSlotsJson;
	}

	public class OpenChestResult : BackendResult
	{
		public int chestIndex;
		public string chestSlotsJson;
		public OpenChestResultChestContents contents;
		/// <summary>
		/// The gem balance after opening.
		/// </summary>
		public int gems = -1;
	}

	public class OpenEngramsResultTank
	{
		public Tank tank;
		public int amount;
	}

	public class OpenEngramsResultItem
	{
		public int coins;
		public List<OpenEngramsResultTank> tanks = new List<OpenEngramsResultTank>();
	}

	public class OpenEngramsResult : BackendResult
	{
		public List<OpenEngramsResultItem> items = new List<OpenEngramsResultItem>();
	}

	/// <summary>
	/// A daily chest opened: its name as Drop&lt;Chest&gt; looks it up ("Name_TierN" when tiered), what it held,
	/// and the player data the opening changed ("FreeChests", "Stars", "VIPChestTime" or "CoinChestTime").
	/// </summary>
	public class OpenDailyChestResult : BackendResult
	{
		public string chestName;
		public OpenChestResultChestContents contents;
		public Dictionary<string, string> playerData = new Dictionary<string, string>();
	}

	public class OpenFreeChestResult : OpenDailyChestResult
	{
	}

	public class OpenStarChestResult : OpenDailyChestResult
	{
	}

	public class OpenVIPChestResult : OpenDailyChestResult
	{
	}

	public class OpenCoinChestResult : OpenDailyChestResult
	{
	}

	public class GiveTutorialChestResult : BackendResult
	{
		public string chestSlotsJson;
		public int tutorialIndex;
	}

	public class GrantTutorialTankResult : BackendResult
	{
		public List<OpenChestResultTank> tanks = new List<OpenChestResultTank>();
		public int tutorialIndex;
	}

	public class TankStoreItem
	{
		public Tank tank;
		public int count;
		public StoreItemCurrencyType currencyType;
		public int cost;
		public bool available;
	}

	public class TankStore
	{
		public DateTime expiration;
		public List<TankStoreItem> tanks = new List<TankStoreItem>();
	}

	public class GetTankStoreResult : BackendResult
	{
		public TankStore store;
	}

	public class PurchaseFromTankStoreResult : BackendResult
	{
		public int tankStoreItemIndex;
		public Tank tank;
		public int count;
		public int newCoins;
		public int newGems;
		public TankStore store;
	}
}

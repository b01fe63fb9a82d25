/*
 * Gives the rest of the game one static entry point to the backend. Each method and the one
 * property forward their arguments to the BackendPlayFabClient singleton and hand its answers back
 * to the caller. Matchmake is the one method that adds fixed values of its own. The class keeps no
 * state: the singleton is looked up again on every call, so it must exist before any member is
 * used, and any session or region state lives in that instance. Most calls return void and answer
 * later through an Action, while DeserializeObject and foundPreferredRegion return a value at
 * once. This layer checks no arguments and imposes no call order.
 */
using System;
using BackendPlatform.ClientModels;
using Utilities.Singletons;
using Game.TankComponents.Settings;
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace BackendPlatform.Client
{
    /// <summary>
    /// The instance is fetched on each call and never stored here, so callers always reach
    /// whichever instance the singleton holds at that moment.
    /// </summary>
    public static class BackendClientAPI
    {
	    /// <summary>
	    /// The createAccount flag is passed straight through; what happens for a device with no
	    /// account is decided by the singleton from this flag.
	    /// </summary>
	    public static void LogInWithDeviceId(bool createAccount, Action<ClientLoginResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.LogInWithDeviceId (createAccount, resultCallback);
		}

	    /// <summary>
	    /// The server auth code is forwarded as given; this layer neither checks it nor keeps it.
	    /// </summary>
	    public static void LogInWithGooglePlayGames(string serverAuthCode, bool createAccount, Action<ClientLoginResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.LogInWithGooglePlayGames (
				serverAuthCode, createAccount, resultCallback);
		}

	    /// <summary>
	    /// The link calls report their outcome only as a bool, so no error detail reaches the
	    /// caller through this facade.
	    /// </summary>
	    public static void LinkDeviceId(Action<bool> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.LinkDeviceId (resultCallback);
		}

	    public static void LinkGooglePlayGamesAccount(string serverAuthCode, Action<bool> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.LinkGooglePlayGamesAccount (serverAuthCode, resultCallback);
		}

	    /// <summary>
	    /// The list is handed over by reference and not copied here.
	    /// </summary>
	    public static void GetIdsFromGooglePlayIds(List<string> googlePlayIds, Action<GetIdsForGooglePlayIdsResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.GetIdsFromGooglePlayIds (googlePlayIds, resultCallback);
		}

	    public static void Matchmake(string buildVersion, Action<ClientMatchmakeResult> resultCallback) {
			// This is the only method that does not just forward its arguments: the region is
			// fixed to USEast and the mode string to "Standard", so callers of this overload
			// choose only the build version.
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.Matchmake (buildVersion, PlayFab.ClientModels.Region.USEast, "Standard", resultCallback);
		}

	    /// <summary>
	    /// getServerAddress defaults to true, so callers that omit it make the request with that
	    /// flag set.
	    /// </summary>
	    public static void JoinMatch(string lobbyId, Action<ClientMatchmakeResult> resultCallback, bool getServerAddress = true) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.JoinMatch (lobbyId, resultCallback, getServerAddress);
		}

	    public static void UpdatePlayerDisplayName(string displayName, Action<UpdatePlayerDisplayNameResult> resultCallback) {
			// The public name differs from the one it calls: UpdatePlayerDisplayName forwards to
			// SetPlayerDisplayName.
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.SetPlayerDisplayName (displayName, resultCallback);
		}

	    public static void GetPlayerFriendsList(Action<GetPlayerFriendsListResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.GetPlayerFriendsList (resultCallback);
		}

	    /// <summary>
	    /// The force flag is forwarded untouched; its effect is defined in the singleton.
	    /// </summary>
	    public static void SendFriendRequest(string friendId, bool force, Action<FriendRequestResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.SendFriendRequest (friendId, force, resultCallback);
		}

	    public static void AcceptFriendRequest(string friendId, Action<FriendRequestResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.AcceptFriendRequest (friendId, resultCallback);
		}

	    public static void DeclineFriendRequest(string friendId, Action<FriendRequestResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.DeclineFriendRequest (friendId, resultCallback);
		}

	    public static void UnfriendRequest(string friendId, Action<FriendRequestResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.UnfriendRequest (friendId, resultCallback);
		}

		public static void GetPhotonAuthenticationToken(string photonApplicationId, Action<string> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.GetPhotonAuthenticationToken (photonApplicationId, resultCallback);
		}

	    public static void GetTitleNews(Action<GetTitleNewsResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.GetTitleNews (resultCallback);
		}

	    public static void GetStoreItems(string storeId, Action<GetStoreItemsResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.GetStoreItems (storeId, resultCallback);
		}

	    /// <summary>
	    /// The price is an int taken from the caller and is not checked against the store here;
	    /// item, store and currency code are forwarded alongside it.
	    /// </summary>
	    public static void PurchaseItem(string itemId, string storeId, string virtualCurrency, int price, Action<PurchaseItemResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.PurchaseItem (itemId, storeId, virtualCurrency, price, resultCallback);
		}

	    public static void ConsumeItem(string itemInstanceId, int consumeCount, Action<ConsumeItemResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.ConsumeItem (itemInstanceId, consumeCount, resultCallback);
		}

	    public static void GetPlayerInventory(Action<GetPlayerInventoryResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.GetPlayerInventory (resultCallback);
		}

	    public static void GetPlayerProfile(Action<GetPlayerProfileResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.GetPlayerProfile (resultCallback);
		}

	    /// <summary>
	    /// There are two overloads. This one takes the Unity IAP purchase event whole, and the next
	    /// takes a Product and a receipt string supplied separately. Both report through the same
	    /// result type.
	    /// </summary>
	    public static void ValidatePurchase(PurchaseEventArgs args, Action<ValidatePurchaseResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.ValidatePurchase (args, resultCallback);
		}

	    public static void ValidatePurchase(Product product, string receipt, Action<ValidatePurchaseResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.ValidatePurchase (product, receipt, resultCallback);
		}

	    /// <summary>
	    /// Unlike the other calls this one is synchronous: the deserialized object comes back as
	    /// the return value, with no callback.
	    /// </summary>
	    public static T DeserializeObject<T>(string json) {
			return SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.DeserializeObject<T> (json);
		}

	    public static void GetLeaderboard(string statisticName, int startPos, int maxResults, Action<GetPlayerLeaderboardResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.GetLeaderboard (statisticName, startPos, maxResults, resultCallback);
		}

	    /// <summary>
	    /// The value is read fresh from the singleton on each access. FindPreferredRegion takes no
	    /// callback, so this flag is the only thing this facade exposes about its outcome.
	    /// </summary>
	    public static bool foundPreferredRegion {
			get {
				return SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.foundPreferredRegion;
			}
		}

	    public static void UpgradeTank(Tank tank, Action<UpgradeTankResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.UpgradeTank (tank, resultCallback);
		}

	    /// <summary>
	    /// chestIndex is not range-checked here; the same holds for the index passed to OpenChest.
	    /// </summary>
	    public static void UnlockChest(int chestIndex, Action<UnlockChestResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.UnlockChest (chestIndex, resultCallback);
		}

	    /// <summary>
	    /// useGems is forwarded untouched alongside the chest index.
	    /// </summary>
	    public static void OpenChest(int chestIndex, bool useGems, Action<OpenChestResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.OpenChest (chestIndex, useGems, resultCallback);
		}

	    public static void OpenEngrams(bool doublePickups, Action<OpenEngramsResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.OpenEngrams (doublePickups, resultCallback);
		}

	    public static void OpenFreeChest(Action<OpenFreeChestResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.OpenFreeChest (resultCallback);
		}

	    public static void OpenStarChest(Action<OpenStarChestResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.OpenStarChest (resultCallback);
		}

	    public static void OpenVIPChest(Action<OpenVIPChestResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.OpenVIPChest (resultCallback);
		}

	    public static void GiveTutorialChest(Action<GiveTutorialChestResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.GiveTutorialChest (resultCallback);
		}

	    public static void GrantTutorialTank(Action<GrantTutorialTankResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.GrantTutorialTank (resultCallback);
		}

	    public static void GetTankStore(Action<GetTankStoreResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.GetTankStore (resultCallback);
		}

	    /// <summary>
	    /// tankIndex is forwarded without checks.
	    /// </summary>
	    public static void PurchaseFromTankStore(int tankIndex, Action<PurchaseFromTankStoreResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.PurchaseFromTankStore (tankIndex, resultCallback);
		}

	    public static void CheckCoinChestAvailable(Action<bool> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.CheckCoinChestAvailable (resultCallback);
		}

	    public static void OpenCoinChest(Action<OpenCoinChestResult> resultCallback) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.OpenCoinChest (resultCallback);
		}

	    /// <summary>
	    /// This call returns nothing and takes no callback; its result is visible here only through
	    /// foundPreferredRegion.
	    /// </summary>
	    public static void FindPreferredRegion() {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.FindPreferredRegion ();
		}

	    /// <summary>
	    /// Here and in the next overload the callback comes first and the settings second, unlike
	    /// the other methods, where the callback comes last.
	    /// </summary>
	    public static void FindPreferredLobby(Action<List<MatchmadeLobby>> resultCallback, MatchmakingSettings settings) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.FindPreferredLobby (resultCallback, settings);
		}

	    /// <summary>
	    /// This JoinMatch overload is picked by argument types. It takes MatchmakingSettings
	    /// instead of a lobby id and has no getServerAddress flag.
	    /// </summary>
	    public static void JoinMatch(Action<ClientMatchmakeResult> resultCallback, MatchmakingSettings settings) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.JoinMatch (resultCallback, settings);
		}

	    /// <summary>
	    /// Returns the PlayFab CurrentGamesResult type directly rather than a
	    /// BackendPlatform.ClientModels type. regionFilter defaults to null and is forwarded as is.
	    /// </summary>
	    public static void GetAvailableGamesList(Action<PlayFab.ClientModels.CurrentGamesResult> resultCallback, string regionFilter = null) {
			SingletonMonoBehaviour<BackendPlatform.Client.Internal.BackendPlayFabClient>.instance.GetAvailableGamesList (resultCallback, regionFilter);
		}
    }
}

// Stand-in for the PlayFab SDK's client API (PlayFab.PlayFabClientAPI): each call is answered at once from the
// local backend state (Backend.cs) and calls back before it returns. The session is the account last logged in.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.Internal;

namespace PlayFab
{
	/// <summary>
	/// Keeps the logged-in account id in one static field: the login calls set it, Self reads it so
	/// that calls needing a session fail with NotAuthenticated while it is null, and
	/// ForgetAllCredentials clears it. The SessionTicket handed out at login is never checked
	/// again, unlike the service, which authenticates each client call by its session ticket.
	/// </summary>
	public static class PlayFabClientAPI
	{
		static string _playFabId;

		/// <summary>A reset of the engine stand-in ends the session too.</summary>
		static PlayFabClientAPI () { StandIn.Hooks.reset += ForgetAllCredentials; }

		public static bool IsClientLoggedIn () { return _playFabId != null; }
		public static void ForgetAllCredentials () { _playFabId = null; }

		static PlayerState Self (TitleState state)
		{
			if (_playFabId == null)
				throw new PlayFabException (PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method");
			return state.Player (_playFabId);
		}

		static LoginResult LogIn (TitleState state, PlayerState player, bool created, GetPlayerCombinedInfoRequestParams info)
		{
			_playFabId = player.Id;
			return new LoginResult {
				PlayFabId = player.Id,
				NewlyCreated = created,
				SessionTicket = player.Id + "-" + state.NewId (),
				InfoResultPayload = Backend.Payload (state, player, info)
			};
		}

		/// <summary>
		/// Here and in every call of this class, customData and extraHeaders are ignored. The SDK
		/// hands customData back on the result or error and sends extraHeaders with the request.
		/// </summary>
		public static void LoginWithAndroidDeviceID (LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Backend.Call (state => {
				if (string.IsNullOrEmpty (request.AndroidDeviceId))
					throw new PlayFabException (PlayFabErrorCode.InvalidParams, "AndroidDeviceId is required");
				var player = state.Players.Values.FirstOrDefault (p => p.DeviceIds.Contains (request.AndroidDeviceId));
				if (player != null)
					return LogIn (state, player, false, request.InfoRequestParameters);
				if (request.CreateAccount != true)
					throw new PlayFabException (PlayFabErrorCode.AccountNotFound, "User not found");
				player = new PlayerState { Id = state.NewId () };
				player.DeviceIds.Add (request.AndroidDeviceId);
				foreach (var currency in Backend.title.StartingCurrencies)
					player.Currencies [currency.Key] = currency.Value;
				state.Players.Add (player.Id, player);
				return LogIn (state, player, true, request.InfoRequestParameters);
			}, resultCallback, errorCallback);
		}

		/// <summary>A Google server auth code can only be checked with Google, which this machine cannot reach.</summary>
		public static void LoginWithGoogleAccount (LoginWithGoogleAccountRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Backend.Call<LoginResult> (state => {
				throw new PlayFabException (PlayFabErrorCode.InvalidGoogleToken, "Google sign-in could not be verified");
			}, resultCallback, errorCallback);
		}

		public static void LinkAndroidDeviceID (LinkAndroidDeviceIDRequest request, Action<LinkAndroidDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Backend.Call (state => {
				var self = Self (state);
				var owner = state.Players.Values.FirstOrDefault (p => p.DeviceIds.Contains (request.AndroidDeviceId));
				if (owner != null && owner != self)
				{
					if (request.ForceLink != true)
						throw new PlayFabException (PlayFabErrorCode.LinkedAccountAlreadyClaimed, "Device already linked to another account");
					owner.DeviceIds.Remove (request.AndroidDeviceId);
				}
				if (!self.DeviceIds.Contains (request.AndroidDeviceId))
					self.DeviceIds.Add (request.AndroidDeviceId);
				return new LinkAndroidDeviceIDResult ();
			}, resultCallback, errorCallback);
		}

		/// <summary>
		/// Once a session is held, this always fails with InvalidGoogleToken, unlike the service,
		/// which links a Google account whose auth code it can verify.
		/// </summary>
		public static void LinkGoogleAccount (LinkGoogleAccountRequest request, Action<LinkGoogleAccountResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Backend.Call<LinkGoogleAccountResult> (state => {
				Self (state);
				throw new PlayFabException (PlayFabErrorCode.InvalidGoogleToken, "Google sign-in could not be verified");
			}, resultCallback, errorCallback);
		}

		public static void GetPlayFabIDsFromGoogleIDs (GetPlayFabIDsFromGoogleIDsRequest request, Action<GetPlayFabIDsFromGoogleIDsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Backend.Call (state => {
				Self (state);
				var pairs = new List<GooglePlayFabIdPair> ();
				foreach (var googleId in request.GoogleIDs ?? new List<string> ())
				{
					var player = state.Players.Values.FirstOrDefault (p => p.GoogleIds.Contains (googleId));
					pairs.Add (new GooglePlayFabIdPair { GoogleId = googleId, PlayFabId = player != null ? player.Id : null });
				}
				return new GetPlayFabIDsFromGoogleIDsResult { Data = pairs };
			}, resultCallback, errorCallback);
		}

		/// <summary>
		/// Joins the given lobby, or else the open game of that build, mode and region with the most players that
		/// still has room; the ticket is redeemed by that game's server when the player connects.
		/// </summary>
		public static void Matchmake (MatchmakeRequest request, Action<MatchmakeResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Backend.Call (state => {
				var self = Self (state);
				int maxPlayers = MaxPlayers (state);
				GameState game;
				if (!string.IsNullOrEmpty (request.LobbyId))
				{
					game = state.Game (request.LobbyId);
					if (game.Closed)
						return new MatchmakeResult { LobbyID = game.LobbyId, Status = MatchmakeStatus.SessionClosed };
					if (Occupied (game, self.Id) >= maxPlayers)
						return new MatchmakeResult { LobbyID = game.LobbyId, Status = MatchmakeStatus.Waiting, PollWaitTimeMS = 1000 };
				}
				else
				{
					game = state.Games.Values
						.Where (g => !g.Closed && g.Build == request.BuildVersion && (request.GameMode == null || g.GameMode == request.GameMode) &&
							(request.Region == null || g.Region == request.Region.Value) && Occupied (g, self.Id) < maxPlayers)
						.OrderByDescending (g => Occupied (g, self.Id)).FirstOrDefault ();
					if (game == null)
						return new MatchmakeResult { Status = MatchmakeStatus.GameNotFound };
				}
				foreach (var other in state.Games.Values)
				{
					foreach (var ticket in other.Tickets.Where (t => t.Value == self.Id).ToList ())
						other.Tickets.Remove (ticket.Key);
				}
				var newTicket = state.NewId () + state.NewId ();
				game.Tickets.Add (newTicket, self.Id);
				return new MatchmakeResult {
					LobbyID = game.LobbyId,
					Ticket = newTicket,
					ServerIPV4Address = game.IPV4,
					ServerIPV6Address = game.IPV6,
					ServerPublicDNSName = game.DNS,
					ServerPort = game.Port,
					Status = MatchmakeStatus.Complete
				};
			}, resultCallback, errorCallback);
		}

		internal static int MaxPlayers (TitleState state)
		{
			string value;
			int max;
			return state.TitleData.TryGetValue ("maxPlayers", out value) && int.TryParse (value, out max) ? max : 80;
		}

		static int Occupied (GameState game, string exceptPlayer)
		{
			return game.PlayerIds.Count + game.Tickets.Count (t => t.Value != exceptPlayer);
		}

		public static void GetCurrentGames (CurrentGamesRequest request, Action<CurrentGamesResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Backend.Call (state => {
				Self (state);
				var games = state.Games.Values.Where (g => !g.Closed &&
					(request.BuildVersion == null || g.Build == request.BuildVersion) &&
					(request.GameMode == null || g.GameMode == request.GameMode) &&
					(request.Region == null || g.Region == request.Region.Value) &&
					(request.TagFilter == null || request.TagFilter.All (t => g.Tags.ContainsKey (t.Key) && g.Tags [t.Key] == t.Value)))
					.Select (g => new GameInfo {
						LobbyID = g.LobbyId, BuildVersion = g.Build, GameMode = g.GameMode, Region = g.Region,
						Tags = new Dictionary<string, string> (g.Tags),
						ServerIPV4Address = g.IPV4, ServerIPV6Address = g.IPV6, ServerPublicDNSName = g.DNS, ServerPort = g.Port,
						MaxPlayers = MaxPlayers (state), PlayerUserIds = new List<string> (g.PlayerIds)
					}).ToList ();
				return new CurrentGamesResult { Games = games, GameCount = games.Count, PlayerCount = games.Sum (g => g.PlayerUserIds.Count) };
			}, resultCallback, errorCallback);
		}

		public static void UpdateUserTitleDisplayName (UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Backend.Call (state => {
				var self = Self (state);
				var name = request.DisplayName;
				if (name == null || name.Length < 3 || name.Length > 25)
					throw new PlayFabException (PlayFabErrorCode.InvalidParams, "Display name must be 3 to 25 characters");
				if (state.Players.Values.Any (p => p != self && string.Equals (p.DisplayName, name, StringComparison.OrdinalIgnoreCase)))
					throw new PlayFabException (PlayFabErrorCode.NameNotAvailable, "Name not available");
				self.DisplayName = name;
				return new UpdateUserTitleDisplayNameResult { DisplayName = name };
			}, resultCallback, errorCallback);
		}

		public static void GetFriendsList (GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Backend.Call (state => new GetFriendsListResult { Friends = Backend.Friends (state, Self (state)) }, resultCallback, errorCallback);
		}

		/// <summary>
		/// The token is built locally from the player id, the application id and a fresh id, rather
		/// than issued by the service for Photon to verify.
		/// </summary>
		public static void GetPhotonAuthenticationToken (GetPhotonAuthenticationTokenRequest request, Action<GetPhotonAuthenticationTokenResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Backend.Call (state => new GetPhotonAuthenticationTokenResult {
				PhotonCustomAuthenticationToken = Self (state).Id + ":" + request.PhotonApplicationId + ":" + state.NewId ()
			}, resultCallback, errorCallback);
		}

		public static void GetTitleNews (GetTitleNewsRequest request, Action<GetTitleNewsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Backend.Call (state => {
				Self (state);
				var news = Backend.title.News.OrderByDescending (n => n.Timestamp).Take (request.Count ?? 10).ToList ();
				return new GetTitleNewsResult { News = news };
			}, resultCallback, errorCallback);
		}

		public static void GetStoreItems (GetStoreItemsRequest request, Action<GetStoreItemsResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Backend.Call (state => {
				Self (state);
				return new GetStoreItemsResult { StoreId = request.StoreId, Store = Backend.Clone (Store (request.StoreId)) };
			}, resultCallback, errorCallback);
		}

		static List<StoreItem> Store (string storeId)
		{
			List<StoreItem> store;
			if (storeId == null || !Backend.title.Stores.TryGetValue (storeId, out store))
				throw new PlayFabException (PlayFabErrorCode.StoreNotFound, "Store not found: " + storeId);
			return store;
		}

		/// <summary>
		/// Buys a store item with a virtual currency at the store's price; a bundle adds its currencies,
		/// any other item goes to the inventory.
		/// </summary>
		public static void PurchaseItem (PurchaseItemRequest request, Action<PurchaseItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Backend.Call (state => {
				var self = Self (state);
				var storeItem = Store (request.StoreId).Find (i => i.ItemId == request.ItemId);
				uint price;
				if (storeItem == null)
					throw new PlayFabException (PlayFabErrorCode.ItemNotFound, "Item not in store: " + request.ItemId);
				if (request.VirtualCurrency == "RM" || storeItem.VirtualCurrencyPrices == null ||
					!storeItem.VirtualCurrencyPrices.TryGetValue (request.VirtualCurrency ?? "", out price) || price != request.Price)
					throw new PlayFabException (PlayFabErrorCode.WrongPrice, "Wrong price or currency");
				if (self.Currency (request.VirtualCurrency) < price)
					throw new PlayFabException (PlayFabErrorCode.InsufficientFunds, "Insufficient funds");
				self.AddCurrency (request.VirtualCurrency, -(int)price);
				return new PurchaseItemResult { Items = new List<ItemInstance> { CloudScript.Grant (state, self, request.ItemId, 1) } };
			}, resultCallback, errorCallback);
		}

		public static void ConsumeItem (ConsumeItemRequest request, Action<ConsumeItemResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Backend.Call (state => {
				var self = Self (state);
				var item = self.Inventory.Find (i => i.ItemInstanceId == request.ItemInstanceId);
				if (item == null || request.ConsumeCount <= 0 || (item.RemainingUses ?? 0) < request.ConsumeCount)
					throw new PlayFabException (PlayFabErrorCode.InvalidParams, "Item cannot be consumed that many times");
				item.RemainingUses -= request.ConsumeCount;
				if (item.RemainingUses == 0)
					self.Inventory.Remove (item);
				return new ConsumeItemResult { ItemInstanceId = item.ItemInstanceId, RemainingUses = item.RemainingUses.Value };
			}, resultCallback, errorCallback);
		}

		public static void GetUserInventory (GetUserInventoryRequest request, Action<GetUserInventoryResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Backend.Call (state => {
				var self = Self (state);
				return new GetUserInventoryResult { Inventory = Backend.Clone (self.Inventory), VirtualCurrency = new Dictionary<string, int> (self.Currencies) };
			}, resultCallback, errorCallback);
		}

		public static void GetPlayerProfile (GetPlayerProfileRequest request, Action<GetPlayerProfileResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Backend.Call (state => {
				Self (state);
				return new GetPlayerProfileResult { PlayerProfile = Backend.Profile (state.Player (request.PlayFabId ?? _playFabId)) };
			}, resultCallback, errorCallback);
		}

		/// <summary>Billing stand-in: a receipt can only be verified with the store, so none is accepted here.</summary>
		public static void ValidateGooglePlayPurchase (ValidateGooglePlayPurchaseRequest request, Action<ValidateGooglePlayPurchaseResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Backend.Call<ValidateGooglePlayPurchaseResult> (state => {
				Self (state);
				throw new PlayFabException (PlayFabErrorCode.InvalidReceipt, "Receipt could not be verified");
			}, resultCallback, errorCallback);
		}

		public static void GetLeaderboard (GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Backend.Call (state => {
				Self (state);
				int value;
				var ranked = state.Players.Values.Where (p => p.Statistics.TryGetValue (request.StatisticName ?? "", out value))
					.OrderByDescending (p => p.Statistics [request.StatisticName]).ThenBy (p => p.Id).ToList ();
				var entries = new List<PlayerLeaderboardEntry> ();
				for (int i = Math.Max (0, request.StartPosition); i < ranked.Count && entries.Count < (request.MaxResultsCount ?? 100); i++)
					entries.Add (new PlayerLeaderboardEntry { PlayFabId = ranked [i].Id, DisplayName = ranked [i].DisplayName, Position = i, StatValue = ranked [i].Statistics [request.StatisticName] });
				return new GetLeaderboardResult { Leaderboard = entries, NextReset = NextReset (request.StatisticName) };
			}, resultCallback, errorCallback);
		}

		static DateTime? NextReset (string statistic)
		{
			string period;
			var today = DateTime.UtcNow.Date;
			if (statistic == null || !Backend.title.StatisticResets.TryGetValue (statistic, out period))
				return null;
			switch (period)
			{
				case "Day": return today.AddDays (1);
				case "Week": return today.AddDays (7 - ((int)today.DayOfWeek + 6) % 7);
				case "Month": return new DateTime (today.Year, today.Month, 1).AddMonths (1);
				default: return null;
			}
		}

		/// <summary>Runs one of the title's server rules (CloudScript.cs) for the logged-in player.</summary>
		public static void ExecuteCloudScript (ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Backend.Call (state => CloudScript.Execute (state, Self (state), request.FunctionName, request.FunctionParameter, true), resultCallback, errorCallback);
		}

		public static void AndroidDevicePushNotificationRegistration (AndroidDevicePushNotificationRegistrationRequest request, Action<AndroidDevicePushNotificationRegistrationResult> resultCallback, Action<PlayFabError> errorCallback, object customData = null, Dictionary<string, string> extraHeaders = null)
		{
			Backend.Call (state => {
				if (string.IsNullOrEmpty (request.DeviceToken))
					throw new PlayFabException (PlayFabErrorCode.InvalidParams, "DeviceToken is required");
				Self (state).PushToken = request.DeviceToken;
				return new AndroidDevicePushNotificationRegistrationResult ();
			}, resultCallback, errorCallback);
		}
	}
}

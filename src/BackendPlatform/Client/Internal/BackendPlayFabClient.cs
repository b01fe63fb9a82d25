/*
 * Wraps the PlayFab client API for the game. Each public method builds a PlayFab request, converts
 * the success or error answer into a ClientModels result, and hands it to the caller through
 * Answer. Title-specific actions go through Execute, which runs a named cloud script function and
 * reads its JSON answer with a per-call converter. Both transport errors and script errors become
 * results made by Failure or with error set. Matchmaking shares state across calls:
 * FindPreferredRegion stores the busiest region, FindPreferredLobby narrows its game list by it,
 * and JoinMatch tries that list one lobby at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BackendPlatform.ClientModels;
using Game.TankComponents.Progression;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab;
using UnityEngine;
using UnityEngine.Purchasing;
using Utilities.Singletons;
using PF = PlayFab.ClientModels;
using Tank = Game.TankComponents.Settings.Tank;

namespace BackendPlatform.Client.Internal
{
	/// <summary>
	/// The game's client of the PlayFab backend: each call goes to the PlayFab client API (the title's own rules
	/// through its cloud script) and its answer is turned into the BackendPlatform.ClientModels result handed to
	/// the callback. Failures come back as results with error set and the backend's text.
	/// </summary>
	public class BackendPlayFabClient : SingletonMonoBehaviour<BackendPlayFabClient>
	{
		/// <summary>
		/// PlayerPrefs key of this device's id, made once per install.
		/// </summary>
		private const string _deviceIdKey = "BackendDeviceId";
		private const string _gameMode = "Standard";

		/// <summary>
		/// USEast is only a starting value; it is sent in requests only once foundPreferredRegion
		/// is true, so on its own it never filters games.
		/// </summary>
		private PF.Region _preferredRegion = PF.Region.USEast;

		/// <summary>
		/// Set only by a successful FindPreferredRegion that saw at least one game with a region.
		/// While it stays false, FindPreferredLobby asks for games in every region.
		/// </summary>
		public bool foundPreferredRegion { get; private set; }

		/// <summary>
		/// Reads the stored id and creates one when it is missing or empty. The new id is a GUID in
		/// "N" format (32 hex digits, no hyphens) and is written back at once, so every login and
		/// link call on this install reuses the same value.
		/// </summary>
		private static string deviceId
		{
			get
			{
				var id = PlayerPrefs.GetString(_deviceIdKey, "");
				if (string.IsNullOrEmpty(id))
				{
					id = Guid.NewGuid().ToString("N");
					PlayerPrefs.SetString(_deviceIdKey, id);
				}
				return id;
			}
		}

		/// <summary>
		/// Null when BuildSettings.settings is missing, in which case the game-list requests carry
		/// a null build version.
		/// </summary>
		private static string buildVersion
		{
			get { return BuildSettings.settings != null ? BuildSettings.settings.serverCompatabilityVersion : null; }
		}

		#region Login
		/// <summary>
		/// Sends the persisted device id along with _loginInfo, so a single call fills the whole
		/// ClientLoginResult. With createAccount false, a missing account comes back through
		/// LoginFailure with noAccount set.
		/// </summary>
		public void LogInWithDeviceId(bool createAccount, Action<ClientLoginResult> resultCallback)
		{
			PlayFabClientAPI.LoginWithAndroidDeviceID(
				new PF.LoginWithAndroidDeviceIDRequest { AndroidDeviceId = deviceId, CreateAccount = createAccount, InfoRequestParameters = _loginInfo },
				result => Answer(resultCallback, ToLoginResult(result)),
				error => Answer(resultCallback, LoginFailure(error)));
		}

		/// <summary>
		/// Same flow as the device login, but the account is identified by the Google Play Games
		/// server auth code. Login details are requested through the same _loginInfo.
		/// </summary>
		public void LogInWithGooglePlayGames(string serverAuthCode, bool createAccount, Action<ClientLoginResult> resultCallback)
		{
			PlayFabClientAPI.LoginWithGoogleAccount(
				new PF.LoginWithGoogleAccountRequest { ServerAuthCode = serverAuthCode, CreateAccount = createAccount, InfoRequestParameters = _loginInfo },
				result => Answer(resultCallback, ToLoginResult(result)),
				error => Answer(resultCallback, LoginFailure(error)));
		}

		/// <summary>
		/// Attaches this install's device id to the account that is logged in. The callback only
		/// learns success or failure; the backend's error text is dropped.
		/// </summary>
		public void LinkDeviceId(Action<bool> resultCallback)
		{
			PlayFabClientAPI.LinkAndroidDeviceID(new PF.LinkAndroidDeviceIDRequest { AndroidDeviceId = deviceId },
				result => Answer(resultCallback, true), error => Answer(resultCallback, false));
		}

		public void LinkGooglePlayGamesAccount(string serverAuthCode, Action<bool> resultCallback)
		{
			PlayFabClientAPI.LinkGoogleAccount(new PF.LinkGoogleAccountRequest { ServerAuthCode = serverAuthCode },
				result => Answer(resultCallback, true), error => Answer(resultCallback, false));
		}

		/// <summary>
		/// Maps Google Play ids to PlayFab ids in one request. The backend error text is kept on
		/// failure.
		/// </summary>
		public void GetIdsFromGooglePlayIds(List<string> googlePlayIds, Action<GetIdsForGooglePlayIdsResult> resultCallback)
		{
			PlayFabClientAPI.GetPlayFabIDsFromGoogleIDs(new PF.GetPlayFabIDsFromGoogleIDsRequest { GoogleIDs = googlePlayIds },
				result =>
				{
					var answer = new GetIdsForGooglePlayIdsResult();
					foreach (var pair in result.Data)
					{
						// A Google id without an account has no PlayFabId and is skipped. The
						// dictionary indexer means a repeated Google id keeps its last pair.
						if (pair.PlayFabId != null)
							answer.playerIds[pair.GoogleId] = pair.PlayFabId;
					}
					Answer(resultCallback, answer);
				},
				error => Answer(resultCallback, Failure<GetIdsForGooglePlayIdsResult>(error)));
		}

		/// <summary>
		/// Asks for every part that ToLoginResult reads: account info for the name and links, title
		/// data, user data, inventory with currencies, and the profile for memberships.
		/// </summary>
		private static readonly PF.GetPlayerCombinedInfoRequestParams _loginInfo = new PF.GetPlayerCombinedInfoRequestParams
		{
			GetUserAccountInfo = true, GetTitleData = true, GetUserData = true, GetUserInventory = true, GetUserVirtualCurrency = true, GetPlayerProfile = true
		};

		private static ClientLoginResult ToLoginResult(PF.LoginResult result)
		{
			// Inventory and memberships go through the same converters as GetPlayerInventory and
			// GetPlayerProfile, so login and later refreshes give the same shapes. A missing
			// TitleData becomes an empty dictionary.
			var payload = result.InfoResultPayload;
			var answer = new ClientLoginResult
			{
				playerId = result.PlayFabId,
				displayName = payload.AccountInfo.TitleInfo.DisplayName,
				linkedWithDevice = payload.AccountInfo.AndroidDeviceInfo != null,
				linkedWithGooglePlayGames = payload.AccountInfo.GoogleInfo != null,
				titleData = payload.TitleData ?? new Dictionary<string, string>(),
				inventory = ToInventory(payload.UserInventory, payload.UserVirtualCurrency),
				memberships = ToMemberships(payload.PlayerProfile)
			};
			foreach (var pair in payload.UserData)
			{
				// Each user-data record is unwrapped to its plain string value under the same key.
				answer.playerData[pair.Key] = pair.Value.Value;
			}
			return answer;
		}

		private static ClientLoginResult LoginFailure(PlayFabError error)
		{
			var answer = Failure<ClientLoginResult>(error);
			// Looks for the AccountNotFound code, so callers can tell a missing account apart from
			// other login failures.
			answer.noAccount = error.Error == PlayFabErrorCode.AccountNotFound;
			return answer;
		}
		#endregion

		#region Matchmaking
		public void Matchmake(string buildVersion, PF.Region region, string gameMode, Action<ClientMatchmakeResult> resultCallback)
		{
			// Uses the buildVersion, region and gameMode passed by the caller, not this class's
			// buildVersion property or preferred region. The result always includes the server
			// address.
			PlayFabClientAPI.Matchmake(new PF.MatchmakeRequest { BuildVersion = buildVersion, Region = region, GameMode = gameMode },
				result => Answer(resultCallback, ToMatchmakeResult(result, true)),
				error => Answer(resultCallback, Failure<ClientMatchmakeResult>(error)));
		}

		/// <summary>
		/// Asks for a ticket to the given lobby; the addresses are left out when the caller knows them already.
		/// </summary>
		public void JoinMatch(string lobbyId, Action<ClientMatchmakeResult> resultCallback, bool getServerAddress)
		{
			// Only the lobby id goes in the request. When getServerAddress is false,
			// ToMatchmakeResult leaves the addresses null and the port 0.
			PlayFabClientAPI.Matchmake(new PF.MatchmakeRequest { LobbyId = lobbyId },
				result => Answer(resultCallback, ToMatchmakeResult(result, getServerAddress)),
				error => Answer(resultCallback, Failure<ClientMatchmakeResult>(error)));
		}

		/// <summary>
		/// Tries the preferred lobbies in order, at most settings.maxAttemptedMatches of them, until one gives a
		/// ticket.
		/// </summary>
		public void JoinMatch(Action<ClientMatchmakeResult> resultCallback, MatchmakingSettings settings)
		{
			FindPreferredLobby(lobbies =>
			{
				int attempt = 0;
				// Declared null first so the lambda can refer to itself. Each JoinMatch answer
				// re-enters tryNext with that attempt's result, so lobbies are tried one after
				// another, never at the same time.
				Action<ClientMatchmakeResult> tryNext = null;
				tryNext = previous =>
				{
					// Because && binds tighter than ||, this reads (previous succeeded) or (no
					// lobby left) or (attempt limit reached). Example with lobbies A, B, C and
					// maxAttemptedMatches 2: A fails, then B fails, then attempt is 2, so B's
					// result is answered.
					if (previous != null && previous.serverAvailable || attempt >= lobbies.Count || attempt >= settings.maxAttemptedMatches)
					{
						// After failed attempts, the last lobby's result is passed on with its
						// status. A result carrying only "No Games Found" appears only when no
						// lobby was tried at all.
						Answer(resultCallback, previous ?? new ClientMatchmakeResult { errorMessage = "No Games Found" });
						return;
					}
					// The post-increment moves to the next lobby before the asynchronous call
					// returns, so the next tryNext sees the updated count.
					JoinMatch(lobbies[attempt++].lobbyId, tryNext, true);
				};
				tryNext(null);
			}, settings);
		}

		/// <summary>
		/// The preferred region's lobbies with room left (the padding kept free): those between the minimum and
		/// maximum preferred populations first, then the rest, fuller lobbies first within each.
		/// </summary>
		public void FindPreferredLobby(Action<List<MatchmadeLobby>> resultCallback, MatchmakingSettings settings)
		{
			// The region stays null until FindPreferredRegion has succeeded, so until then the
			// list spans all regions.
			PlayFabClientAPI.GetCurrentGames(new PF.CurrentGamesRequest { BuildVersion = buildVersion, Region = foundPreferredRegion ? _preferredRegion : (PF.Region?)null },
				result =>
				{
					// Example with maxPlayersPerServer 16 and padding 2: lobbies under 14 players
					// are kept. With a preferred band of 4 to 10, lobbies of 3, 6, 9 and 12
					// players come out ordered 9, 6, 12, 3, because the band's upper bound is
					// exclusive.
					var lobbies = result.Games
						.Where(game => game.PlayerUserIds.Count < settings.maxPlayersPerServer - settings.availablePlayersPaddingPerServer)
						.Select(game => new MatchmadeLobby { lobbyId = game.LobbyID, players = game.PlayerUserIds.Count })
						.OrderBy(lobby => lobby.players >= settings.minPreferredPlayersPerServer && lobby.players < settings.maxPreferredPlayersPerServer ? 0 : 1)
						.ThenByDescending(lobby => lobby.players)
						.ToList();
					Answer(resultCallback, lobbies);
				},
				error => Answer(resultCallback, new List<MatchmadeLobby>()));
		}

		/// <summary>
		/// The region holding the most games of this build becomes the preferred one.
		/// </summary>
		public void FindPreferredRegion()
		{
			PlayFabClientAPI.GetCurrentGames(new PF.CurrentGamesRequest { BuildVersion = buildVersion },
				result =>
				{
					// Games with no region are ignored. A tie in game count goes to the lower
					// Region value through ThenBy, so the same list always picks the same region.
					var best = result.Games.Where(game => game.Region.HasValue).GroupBy(game => game.Region.Value)
						.OrderByDescending(group => group.Count()).ThenBy(group => group.Key).FirstOrDefault();
					// With no regioned games, the earlier choice and flag are left as they were.
					// This method has no callback, so callers see the outcome only through
					// foundPreferredRegion.
					if (best != null)
					{
						_preferredRegion = best.Key;
						foundPreferredRegion = true;
					}
				},
				error => Debug.LogWarning("Preferred region not found: " + error.ErrorMessage));
		}

		/// <summary>
		/// The open games of this build, only those tagged with the region when one is given; an empty list when
		/// the backend cannot be reached.
		/// </summary>
		public void GetAvailableGamesList(Action<PF.CurrentGamesResult> resultCallback, string regionFilter)
		{
			// Matches only games whose CustomRegion tag equals regionFilter. A null filter sends
			// no tag filter, so every open game of the build is returned.
			var tags = regionFilter != null ? new Dictionary<string, string> { { "CustomRegion", regionFilter } } : null;
			PlayFabClientAPI.GetCurrentGames(new PF.CurrentGamesRequest { BuildVersion = buildVersion, TagFilter = tags },
				result => Answer(resultCallback, result),
				error => Answer(resultCallback, new PF.CurrentGamesResult { Games = new List<PF.GameInfo>() }));
		}

		private static ClientMatchmakeResult ToMatchmakeResult(PF.MatchmakeResult result, bool withAddress)
		{
			var answer = new ClientMatchmakeResult
			{
				serverAvailable = result.Status == PF.MatchmakeStatus.Complete,
				pollWaitTimeMS = result.PollWaitTimeMS ?? 0,
				lobbyId = result.LobbyID,
				serverTicket = result.Ticket,
				errorMessage = result.Status != PF.MatchmakeStatus.Complete ? result.Status.ToString() : null
			};
			if (withAddress)
			{
				answer.serverIPV4Address = result.ServerIPV4Address;
				answer.serverIPV6Address = result.ServerIPV6Address;
				answer.serverDNSAddress = result.ServerPublicDNSName;
				answer.serverPort = result.ServerPort ?? 0;
			}
			return answer;
		}
		#endregion

		#region Account and friends
		public void SetPlayerDisplayName(string displayName, Action<UpdatePlayerDisplayNameResult> resultCallback)
		{
			// On success, the display name is the one the backend stored.
			PlayFabClientAPI.UpdateUserTitleDisplayName(new PF.UpdateUserTitleDisplayNameRequest { DisplayName = displayName },
				result => Answer(resultCallback, new UpdatePlayerDisplayNameResult { displayName = result.DisplayName }),
				error => Answer(resultCallback, Failure<UpdatePlayerDisplayNameResult>(error)));
		}

		public void GetPlayerFriendsList(Action<GetPlayerFriendsListResult> resultCallback)
		{
			PlayFabClientAPI.GetFriendsList(new PF.GetFriendsListRequest(),
				result => Answer(resultCallback, new GetPlayerFriendsListResult { friends = ToFriends(result.Friends) }),
				error => Answer(resultCallback, Failure<GetPlayerFriendsListResult>(error)));
		}

		public static List<GetPlayerFriendsListResultFriend> ToFriends(List<PF.FriendInfo> friends)
		{
			// Tags are passed through as the backend gave them, and can be null when a friend has
			// none.
			return friends.Select(friend => new GetPlayerFriendsListResultFriend { playerId = friend.FriendPlayFabId, displayName = friend.TitleDisplayName, tags = friend.Tags }).ToList();
		}

		/// <summary>
		/// force makes both players friends at once, as when answering the other player's invite.
		/// </summary>
		public void SendFriendRequest(string friendId, bool force, Action<FriendRequestResult> resultCallback)
		{
			// Calls the cloud script. The converter ignores the answer, so success carries no data
			// beyond error being false.
			Execute("SendFriendRequest", new { FriendPlayFabId = friendId, Force = force }, data => new FriendRequestResult(), resultCallback);
		}

		public void AcceptFriendRequest(string friendId, Action<FriendRequestResult> resultCallback)
		{
			Execute("AcceptFriendRequest", new { FriendPlayFabId = friendId }, data => new FriendRequestResult(), resultCallback);
		}

		public void DeclineFriendRequest(string friendId, Action<FriendRequestResult> resultCallback)
		{
			Execute("DeclineFriendRequest", new { FriendPlayFabId = friendId }, data => new FriendRequestResult(), resultCallback);
		}

		public void UnfriendRequest(string friendId, Action<FriendRequestResult> resultCallback)
		{
			// Calls the cloud script function named RemoveFriend.
			Execute("RemoveFriend", new { FriendPlayFabId = friendId }, data => new FriendRequestResult(), resultCallback);
		}

		/// <summary>
		/// Answers null when no token could be had.
		/// </summary>
		public void GetPhotonAuthenticationToken(string photonApplicationId, Action<string> resultCallback)
		{
			// Both a failure and a missing token reach the caller as null; the error text is
			// dropped.
			PlayFabClientAPI.GetPhotonAuthenticationToken(new PF.GetPhotonAuthenticationTokenRequest { PhotonApplicationId = photonApplicationId },
				result => Answer(resultCallback, result.PhotonCustomAuthenticationToken),
				error => Answer(resultCallback, (string)null));
		}

		/// <summary>
		/// The latest news item; title and body stay null when there is none.
		/// </summary>
		public void GetTitleNews(Action<GetTitleNewsResult> resultCallback)
		{
			PlayFabClientAPI.GetTitleNews(new PF.GetTitleNewsRequest { Count = 1 },
				result =>
				{
					// Only one item is requested, so FirstOrDefault gives either that item or null
					// when there is no news.
					var news = result.News.FirstOrDefault();
					Answer(resultCallback, new GetTitleNewsResult { title = news != null ? news.Title : null, body = news != null ? news.Body : null });
				},
				error => Answer(resultCallback, Failure<GetTitleNewsResult>(error)));
		}

		public void GetLeaderboard(string statisticName, int startPos, int maxResults, Action<GetPlayerLeaderboardResult> resultCallback)
		{
			// When the statistic has no reset, nextReset falls back to DateTime.MinValue. Failures
			// still carry leaderboardName, so callers can tell which board failed.
			PlayFabClientAPI.GetLeaderboard(new PF.GetLeaderboardRequest { StatisticName = statisticName, StartPosition = startPos, MaxResultsCount = maxResults },
				result => Answer(resultCallback, new GetPlayerLeaderboardResult
				{
					leaderboardName = statisticName,
					nextReset = result.NextReset ?? DateTime.MinValue,
					players = result.Leaderboard.Select(entry => new PlayerLeaderboardEntryItem { displayName = entry.DisplayName, playerId = entry.PlayFabId, position = entry.Position, statValue = entry.StatValue }).ToList()
				}),
				error =>
				{
					var answer = Failure<GetPlayerLeaderboardResult>(error);
					answer.leaderboardName = statisticName;
					Answer(resultCallback, answer);
				});
		}
		#endregion

		#region Inventory and stores
		public void GetStoreItems(string storeId, Action<GetStoreItemsResult> resultCallback)
		{
			// A null CustomData becomes an empty JObject, whose ToString is "{}". Missing prices
			// become an empty dictionary, so callers never meet nulls here.
			PlayFabClientAPI.GetStoreItems(new PF.GetStoreItemsRequest { StoreId = storeId },
				result => Answer(resultCallback, new GetStoreItemsResult
				{
					items = result.Store.Select(item => new GetStoreItemsResultItem
					{
						itemId = item.ItemId,
						customData = item.CustomData ?? new JObject(),
						virtualCurrencyPrices = item.VirtualCurrencyPrices ?? new Dictionary<string, uint>()
					}).ToList()
				}),
				error => Answer(resultCallback, Failure<GetStoreItemsResult>(error)));
		}

		public void PurchaseItem(string itemId, string storeId, string virtualCurrency, int price, Action<PurchaseItemResult> resultCallback)
		{
			// Item, store, currency and price go to the backend as given. Only the requested item
			// id is echoed back, on success and on failure alike.
			PlayFabClientAPI.PurchaseItem(new PF.PurchaseItemRequest { ItemId = itemId, StoreId = storeId, VirtualCurrency = virtualCurrency, Price = price },
				result => Answer(resultCallback, new PurchaseItemResult { itemId = itemId }),
				error =>
				{
					var answer = Failure<PurchaseItemResult>(error);
					answer.itemId = itemId;
					Answer(resultCallback, answer);
				});
		}

		public void ConsumeItem(string itemInstanceId, int consumeCount, Action<ConsumeItemResult> resultCallback)
		{
			// remainingUses is the count the backend reports after consuming.
			PlayFabClientAPI.ConsumeItem(new PF.ConsumeItemRequest { ItemInstanceId = itemInstanceId, ConsumeCount = consumeCount },
				result => Answer(resultCallback, new ConsumeItemResult { remainingUses = result.RemainingUses }),
				error => Answer(resultCallback, Failure<ConsumeItemResult>(error)));
		}

		public void GetPlayerInventory(Action<GetPlayerInventoryResult> resultCallback)
		{
			PlayFabClientAPI.GetUserInventory(new PF.GetUserInventoryRequest(),
				result => Answer(resultCallback, new GetPlayerInventoryResult { inventory = ToInventory(result.Inventory, result.VirtualCurrency) }),
				error => Answer(resultCallback, Failure<GetPlayerInventoryResult>(error)));
		}

		public void GetPlayerProfile(Action<GetPlayerProfileResult> resultCallback)
		{
			PlayFabClientAPI.GetPlayerProfile(new PF.GetPlayerProfileRequest(),
				result => Answer(resultCallback, new GetPlayerProfileResult { memberships = ToMemberships(result.PlayerProfile) }),
				error => Answer(resultCallback, Failure<GetPlayerProfileResult>(error)));
		}

		public void ValidatePurchase(PurchaseEventArgs args, Action<ValidatePurchaseResult> resultCallback)
		{
			// Takes the product and its receipt from Unity IAP's purchase event.
			ValidatePurchase(args.purchasedProduct, args.purchasedProduct.receipt, resultCallback);
		}

		/// <summary>
		/// The store's receipt goes to the backend, which grants the purchase only once it has verified it.
		/// </summary>
		public void ValidatePurchase(Product product, string receipt, Action<ValidatePurchaseResult> resultCallback)
		{
			// The receipt is always sent as a Google Play receipt. The product is attached to the
			// result either way, so the caller can confirm or retry that product.
			PlayFabClientAPI.ValidateGooglePlayPurchase(new PF.ValidateGooglePlayPurchaseRequest { ReceiptJson = receipt },
				result => Answer(resultCallback, new ValidatePurchaseResult { purchasedProduct = product }),
				error =>
				{
					var answer = Failure<ValidatePurchaseResult>(error);
					answer.purchasedProduct = product;
					Answer(resultCallback, answer);
				});
		}

		public static PlayerInventory ToInventory(List<PF.ItemInstance> items, Dictionary<string, int> currencies)
		{
			// Null item lists and null currency maps become empty ones. The currencies are copied
			// into a new dictionary, so changes to the result leave PlayFab's object untouched.
			return new PlayerInventory
			{
				items = (items ?? new List<PF.ItemInstance>()).Select(item => new InventoryItem
				{
					itemId = item.ItemId,
					itemInstanceId = item.ItemInstanceId,
					remainingUses = item.RemainingUses,
					customData = item.CustomData ?? new Dictionary<string, string>()
				}).ToList(),
				virtualCurrency = currencies != null ? new Dictionary<string, int>(currencies) : new Dictionary<string, int>()
			};
		}

		public static List<PlayerMembership> ToMemberships(PF.PlayerProfileModel profile)
		{
			// A missing profile or membership list gives an empty list rather than null.
			if (profile == null || profile.Memberships == null)
				return new List<PlayerMembership>();
			return profile.Memberships.Select(membership => new PlayerMembership { membershipId = membership.MembershipId }).ToList();
		}

		/// <summary>
		/// Json.NET's reading: objects nested in an object or list typed object come back as JSON objects whose
		/// ToString is their JSON text.
		/// </summary>
		public T DeserializeObject<T>(string json)
		{
			return JsonConvert.DeserializeObject<T>(json);
		}
		#endregion

		#region Progression
		public void UpgradeTank(Tank tank, Action<UpgradeTankResult> resultCallback)
		{
			// Sends the tank's name as its id. Every field is cast straight from the script's
			// answer, so the script must return all four keys as numbers.
			Execute("UpgradeTank", new { TankId = tank.name }, data => new UpgradeTankResult
			{
				tank = tank,
				newUpgradeLevel = (int)data["UpgradeLevel"],
				newTankCount = (int)data["TankCount"],
				newCoinCount = (int)data["Coins"],
				newXP = (int)data["XP"]
			}, resultCallback);
		}

		public void UnlockChest(int chestIndex, Action<UnlockChestResult> resultCallback)
		{
			// ChestSlots comes back as a JSON string that is passed on unparsed for the caller to
			// read.
			Execute("UnlockChest", new { ChestIndex = chestIndex }, data => new UnlockChestResult { chestSlotsJson = (string)data["ChestSlots"] }, resultCallback);
		}

		/// <summary>
		/// A failed answer still names the chest index asked for.
		/// </summary>
		public void OpenChest(int chestIndex, bool useGems, Action<OpenChestResult> resultCallback)
		{
			// A failed call leaves gems at its default of -1, which marks the value as not set.
			Execute("OpenChest", new { ChestIndex = chestIndex, UseGems = useGems }, data => new OpenChestResult
			{
				chestIndex = (int)data["ChestIndex"],
				chestSlotsJson = (string)data["ChestSlots"],
				contents = ToContents(data["Contents"]),
				gems = (int)data["Gems"]
			}, result =>
			{
				// This wrapper also runs on success, so chestIndex always ends up as the requested
				// index, replacing the value read from the answer.
				result.chestIndex = chestIndex;
				Answer(resultCallback, result);
			});
		}

		public void OpenEngrams(bool doublePickups, Action<OpenEngramsResult> resultCallback)
		{
			// Items is read as an array with one entry per engram, each giving coins and a
			// tank-to-amount object. Tanks unknown to this build are dropped by ToTanks.
			Execute("OpenEngrams", new { DoublePickups = doublePickups }, data => new OpenEngramsResult
			{
				items = data["Items"].Select(item => new OpenEngramsResultItem
				{
					coins = (int)item["Coins"],
					tanks = ToTanks(item["Tanks"]).Select(tank => new OpenEngramsResultTank { tank = tank.Key, amount = tank.Value }).ToList()
				}).ToList()
			}, resultCallback);
		}

		public void OpenFreeChest(Action<OpenFreeChestResult> resultCallback)
		{
			// All four daily chests send no parameter and share ToDailyChest; only the script
			// function and the result type differ.
			Execute("OpenFreeChest", null, ToDailyChest<OpenFreeChestResult>, resultCallback);
		}

		public void OpenStarChest(Action<OpenStarChestResult> resultCallback)
		{
			Execute("OpenStarChest", null, ToDailyChest<OpenStarChestResult>, resultCallback);
		}

		public void OpenVIPChest(Action<OpenVIPChestResult> resultCallback)
		{
			Execute("OpenVIPChest", null, ToDailyChest<OpenVIPChestResult>, resultCallback);
		}

		public void OpenCoinChest(Action<OpenCoinChestResult> resultCallback)
		{
			Execute("OpenCoinChest", null, ToDailyChest<OpenCoinChestResult>, resultCallback);
		}

		/// <summary>
		/// Answers false too when the backend cannot be reached.
		/// </summary>
		public void CheckCoinChestAvailable(Action<bool> resultCallback)
		{
			// This flag is shared with the converter and is set only when the script answered.
			// After a transport or script error it stays false, and the error check also yields
			// false.
			bool available = false;
			Execute("CheckCoinChestAvailable", null, data =>
			{
				available = (bool)data["Available"];
				return new BackendResult();
			}, result => Answer(resultCallback, !result.error && available));
		}

		public void GiveTutorialChest(Action<GiveTutorialChestResult> resultCallback)
		{
			Execute("GiveTutorialChest", null, ToTutorialChest, resultCallback);
		}

		public static GiveTutorialChestResult ToTutorialChest(JObject data)
		{
			// ChestSlots stays a JSON string; TutorialIndex is the step the backend recorded.
			return new GiveTutorialChestResult { chestSlotsJson = (string)data["ChestSlots"], tutorialIndex = (int)data["TutorialIndex"] };
		}

		public void GrantTutorialTank(Action<GrantTutorialTankResult> resultCallback)
		{
			// The tanks are reported in the same shape as chest contents, through
			// OpenChestResultTank.
			Execute("GrantTutorialTank", null, data => new GrantTutorialTankResult
			{
				tanks = ToTanks(data["Tanks"]).Select(tank => new OpenChestResultTank { tank = tank.Key, amount = tank.Value }).ToList(),
				tutorialIndex = (int)data["TutorialIndex"]
			}, resultCallback);
		}

		public void GetTankStore(Action<GetTankStoreResult> resultCallback)
		{
			Execute("GetTankStore", null, data => new GetTankStoreResult { store = ToTankStore(data["Store"]) }, resultCallback);
		}

		public void PurchaseFromTankStore(int tankIndex, Action<PurchaseFromTankStoreResult> resultCallback)
		{
			// Sends the offer's index in the store list, which ToTankStore keeps in backend order.
			// The answer carries the new balances and the refreshed store, so no separate
			// GetTankStore call is needed.
			Execute("PurchaseFromTankStore", new { Index = tankIndex }, data => new PurchaseFromTankStoreResult
			{
				tankStoreItemIndex = (int)data["Index"],
				tank = GetTank((string)data["TankId"]),
				count = (int)data["Count"],
				newCoins = (int)data["Coins"],
				newGems = (int)data["Gems"],
				store = ToTankStore(data["Store"])
			}, resultCallback);
		}

		private static Tank GetTank(string tankId)
		{
			Tank tank;
			// Tank.sortedTanks is keyed by tank id. A null id or one this build does not know
			// gives null instead of throwing.
			return tankId != null && Tank.sortedTanks.TryGetValue(tankId, out tank) ? tank : null;
		}

		/// <summary>
		/// Tank id to amount, leaving out ids this build has no tank for.
		/// </summary>
		private static List<KeyValuePair<Tank, int>> ToTanks(JToken tanks)
		{
			var list = new List<KeyValuePair<Tank, int>>();
			// A missing or non-object token is read as an empty object, giving an empty list.
			// Example: {"A":2,"Z":1} where only A is known gives one pair (A, 2).
			foreach (var pair in (tanks as JObject ?? new JObject()).Properties())
			{
				var tank = GetTank(pair.Name);
				if (tank != null)
					list.Add(new KeyValuePair<Tank, int>(tank, (int)pair.Value));
			}
			return list;
		}

		public static OpenChestResultChestContents ToContents(JToken contents)
		{
			return new OpenChestResultChestContents
			{
				coins = (int)contents["Coins"],
				gems = (int)contents["Gems"],
				tanks = ToTanks(contents["Tanks"]).Select(tank => new OpenChestResultTank { tank = tank.Key, amount = tank.Value }).ToList()
			};
		}

		private static T ToDailyChest<T>(JObject data) where T : OpenDailyChestResult, new()
		{
			var answer = new T { chestName = (string)data["Chest"], contents = ToContents(data["Contents"]) };
			// The Data object lists the player-data keys the opening changed. Each value is cast
			// to a string and stored in playerData under the same key.
			foreach (var pair in ((JObject)data["Data"]).Properties())
			{
				answer.playerData[pair.Name] = (string)pair.Value;
			}
			return answer;
		}

		/// <summary>
		/// Offers keep the backend's order, since purchases name them by index; a tank this build lacks stays as
		/// a null tank.
		/// </summary>
		private static TankStore ToTankStore(JToken store)
		{
			return new TankStore
			{
				expiration = DateTimeOffset.FromUnixTimeMilliseconds((long)store["Expiration"]).UtcDateTime,
				tanks = store["Tanks"].Select(item => new TankStoreItem
				{
					tank = GetTank((string)item["TankId"]),
					count = (int)item["Count"],
					currencyType = (string)item["Currency"] == "CN" ? StoreItemCurrencyType.Coins :
						(string)item["Currency"] == "GM" ? StoreItemCurrencyType.Gems : StoreItemCurrencyType.RealMoney,
					cost = (int)item["Cost"],
					available = (bool)item["Available"]
				}).ToList()
			};
		}
		#endregion

		#region Calls
		/// <summary>
		/// Runs one of the title's rules on the backend for this player and converts its answer.
		/// </summary>
		private static void Execute<T>(string functionName, object parameter, Func<JObject, T> convert, Action<T> resultCallback) where T : BackendResult, new()
		{
			// The parameter object is serialized by the PlayFab SDK, so anonymous objects work and
			// null sends no arguments.
			PlayFabClientAPI.ExecuteCloudScript(new PF.ExecuteCloudScriptRequest { FunctionName = functionName, FunctionParameter = parameter },
				result =>
				{
					// A function that throws still comes back through the success path with Error
					// set, so that case is checked here, apart from transport errors.
					if (result.Error != null)
					{
						Answer(resultCallback, new T { error = true, errorMessage = result.Error.Message });
						return;
					}
					// The function's answer is turned into a JObject for convert, so every
					// function called this way must return a JSON object.
					Answer(resultCallback, convert(JObject.FromObject(result.FunctionResult)));
				},
				error => Answer(resultCallback, Failure<T>(error)));
		}

		public static T Failure<T>(PlayFabError error) where T : BackendResult, new()
		{
			// Copies only the backend's message. Callers that need more, such as noAccount or the
			// requested ids, set those fields on the returned result.
			return new T { error = true, errorMessage = error.ErrorMessage };
		}

		private static void Answer<T>(Action<T> callback, T result)
		{
			// A null callback is skipped, so callers can fire a request without waiting for its
			// answer.
			if (callback != null)
				callback(result);
		}
		#endregion
	}
}

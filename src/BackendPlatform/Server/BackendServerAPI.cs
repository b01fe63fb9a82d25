/*
 * Runs a dedicated server's calls to PlayFab, with each request asynchronous and each answer
 * mapped to a BackendPlatform result model. StartServer must succeed first, because it stores
 * lobbyId. Until then, the tag, state, player-removal and deregistration calls do nothing or
 * answer false. Cloud script rewards go through Execute, which turns both a script error and a
 * failed request into a result with error set. Calls with nothing to return log their failures
 * through LogError, and every answer passes through Answer, so callers may pass a null callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BackendPlatform.Client.Internal;
using BackendPlatform.ClientModels;
using BackendPlatform.ServerModels;
using Newtonsoft.Json.Linq;
using PlayFab;
using UnityEngine;
using PF = PlayFab.ClientModels;
using PFS = PlayFab.ServerModels;

namespace BackendPlatform.Server
{
	/// <summary>
	/// A dedicated server's side of the PlayFab backend: it registers this server as a game (by the address in
	/// ServerSettingsData), keeps its tags and state, checks the tickets players connect with and calls the
	/// title's rules for its players. Results come back as BackendPlatform models, failures with error set.
	/// </summary>
	public static class BackendServerAPI
	{
		/// <summary>
		/// Sent as the game mode of every registration this server makes.
		/// </summary>
		private const string _gameMode = "Standard";

		/// <summary>
		/// The lobby this server is registered as; null until StartServer succeeds and after DeregisterServer.
		/// </summary>
		public static string lobbyId { get; private set; }

		/// <summary>
		/// Registers the server; the callback gets the lobby id, and is not called when registration fails.
		/// </summary>
		public static void StartServer(Action<string> resultCallback)
		{
			// The one host name serves as the DNS lookup target for both address families and as
			// the public DNS name.
			var host = ServerSettingsData.ServerHostName;
			PF.Region region;
			// A region string that does not parse, such as a misspelled name, falls back to USEast
			// instead of failing registration.
			if (!Enum.TryParse(ServerSettingsData.ServerHostRegion, out region))
			{
				region = PF.Region.USEast;
			}

			// Build is null when no build settings are loaded. The IPv4 address falls back to
			// loopback when the host has no IPv4 address or the lookup fails, while the IPv6
			// address is simply left null.
			PlayFabServerAPI.RegisterGame(new PFS.RegisterGameRequest
				{
					Build = BuildSettings.settings != null ? BuildSettings.settings.serverCompatabilityVersion : null,
					GameMode = _gameMode,
					Region = region,
					ServerHost = host,
					ServerPort = ServerSettingsData.ServerHostPort,
					ServerIPV4Address = GetAddress(host, AddressFamily.InterNetwork) ?? IPAddress.Loopback.ToString(),
					ServerIPV6Address = GetAddress(host, AddressFamily.InterNetworkV6),
					ServerPublicDNSName = host
				},
				result =>
				{
					// Stored before the callback runs, so the callback can already make the lobby
					// calls that need lobbyId.
					lobbyId = result.LobbyId;
					Answer(resultCallback, lobbyId);
				},
				error => Debug.LogError("Server could not register: " + error.ErrorMessage));
		}

		/// <summary>
		/// Answers the first DNS address of the given family as text. It answers null when there is
		/// none or the lookup throws a SocketException.
		/// </summary>
		private static string GetAddress(string host, AddressFamily family)
		{
			try
			{
				var address = Dns.GetHostAddresses(host).FirstOrDefault(a => a.AddressFamily == family);
				return address != null ? address.ToString() : null;
			}
			catch (SocketException)
			{
				return null;
			}
		}

		/// <summary>
		/// Answers an empty set when the backend cannot be reached, so the defaults apply.
		/// </summary>
		public static void GetTitleData(Action<Dictionary<string, string>> resultCallback)
		{
			// Answers on failure as well, so callers always get a dictionary and never need an
			// error path.
			PlayFabServerAPI.GetTitleData(new PFS.GetTitleDataRequest(),
				result => Answer(resultCallback, result.Data),
				error =>
				{
					Debug.LogError("Title data not read: " + error.ErrorMessage);
					Answer(resultCallback, new Dictionary<string, string>());
				});
		}

		public static void SetGameServerInstanceTags(Dictionary<string, string> tags, Action<bool> resultCallback)
		{
			// Before registration there is no lobby to tag, so it answers false without sending a
			// request.
			if (lobbyId == null)
			{
				Answer(resultCallback, false);
				return;
			}
			// Success or failure is reduced to a bool, and the error details are not passed on.
			PlayFabServerAPI.SetGameServerInstanceTags(new PFS.SetGameServerInstanceTagsRequest { LobbyId = lobbyId, Tags = tags },
				result => Answer(resultCallback, true),
				error => Answer(resultCallback, false));
		}

		/// <summary>
		/// A closed server is no longer offered to players looking for a game.
		/// </summary>
		public static void SetGameServerInstanceState(bool closed)
		{
			if (lobbyId == null)
				return;
			// No success callback is needed; only a failure is logged.
			PlayFabServerAPI.SetGameServerInstanceState(
				new PFS.SetGameServerInstanceStateRequest { LobbyId = lobbyId, State = closed ? PFS.GameInstanceState.Closed : PFS.GameInstanceState.Open },
				null, LogError);
		}

		public static void DeregisterServer()
		{
			if (lobbyId == null)
				return;
			// lobbyId is cleared at once, without waiting for the reply, so the lobby calls become
			// no-ops even if deregistration fails.
			PlayFabServerAPI.DeregisterGame(new PFS.DeregisterGameRequest { LobbyId = lobbyId }, null, LogError);
			lobbyId = null;
		}

		public static void WriteTitleEvent(string eventName, Dictionary<string, object> data)
		{
			// Does not use lobbyId, so it works before StartServer and after DeregisterServer.
			PlayFabServerAPI.WriteTitleEvent(new PFS.WriteTitleEventRequest { EventName = eventName, Body = data }, null, LogError);
		}

		/// <summary>
		/// Redeems the ticket a connecting client sent: valid once, for a ticket handed out for this server.
		/// </summary>
		public static void AddPlayer(string ticket, Action<AddPlayerResult> resultCallback)
		{
			// The request carries lobbyId as it stands, null before registration. playerId and
			// displayName are null when the reply has no user info, and a reply-level error goes
			// to errorMessage.
			PlayFabServerAPI.RedeemMatchmakerTicket(new PFS.RedeemMatchmakerTicketRequest { LobbyId = lobbyId, Ticket = ticket },
				result => Answer(resultCallback, new AddPlayerResult
				{
					validPlayer = result.TicketIsValid,
					playerId = result.UserInfo != null ? result.UserInfo.PlayFabId : null,
					displayName = result.UserInfo != null ? result.UserInfo.TitleInfo.DisplayName : null,
					errorMessage = result.Error
				}),
				error => Answer(resultCallback, BackendPlayFabClient.Failure<AddPlayerResult>(error)));
		}

		public static void RemovePlayer(string playerId)
		{
			// Skipped before registration or for an empty id, since there is nothing to report.
			if (lobbyId == null || string.IsNullOrEmpty(playerId))
				return;
			PlayFabServerAPI.NotifyMatchmakerPlayerLeft(new PFS.NotifyMatchmakerPlayerLeftRequest { LobbyId = lobbyId, PlayFabId = playerId }, null, LogError);
		}

		public static void GetFriends(string userId, Action<ServerModels.GetPlayerFriendsListResult> resultCallback)
		{
			PlayFabServerAPI.GetFriendsList(new PFS.GetFriendsListRequest { PlayFabId = userId },
				result => Answer(resultCallback, new ServerModels.GetPlayerFriendsListResult { friends = BackendPlayFabClient.ToFriends(result.Friends) }),
				error => Answer(resultCallback, BackendPlayFabClient.Failure<ServerModels.GetPlayerFriendsListResult>(error)));
		}

		public static void GetPlayerCombinedInfo(string userId, Action<GetPlayerCombinedInfoResult> resultCallback)
		{
			// Asks for data, inventory, currency and profile in one request. The user data values
			// are flattened to their string Value, dropping the other fields of each record.
			PlayFabServerAPI.GetPlayerCombinedInfo(new PFS.GetPlayerCombinedInfoRequest
				{
					PlayFabId = userId,
					InfoRequestParameters = new PF.GetPlayerCombinedInfoRequestParams { GetUserData = true, GetUserInventory = true, GetUserVirtualCurrency = true, GetPlayerProfile = true }
				},
				result =>
				{
					var payload = result.InfoResultPayload;
					var inventory = BackendPlayFabClient.ToInventory(payload.UserInventory, payload.UserVirtualCurrency);
					Answer(resultCallback, new GetPlayerCombinedInfoResult
					{
						inventoryItems = inventory.items,
						virtualCurrency = inventory.virtualCurrency,
						playerData = payload.UserData.ToDictionary(pair => pair.Key, pair => pair.Value.Value),
						memberships = BackendPlayFabClient.ToMemberships(payload.PlayerProfile)
					});
				},
				error => Answer(resultCallback, BackendPlayFabClient.Failure<GetPlayerCombinedInfoResult>(error)));
		}

		/// <summary>
		/// One star for the level reached; answers the player's star total.
		/// </summary>
		public static void GivePlayerStars(string userId, string scriptPassword, int level, Action<GivePlayerStarsResult> resultCallback)
		{
			// The anonymous object becomes the script's FunctionParameter. For example, a script
			// result of {"Stars": 3} gives stars 3.
			Execute(userId, "GivePlayerStars", new { Password = scriptPassword, Level = level },
				data => new GivePlayerStarsResult { stars = (int)data["Stars"] }, resultCallback);
		}

		public static void GivePlayerTutorialChest(string userId, Action<GiveTutorialChestResult> resultCallback)
		{
			// Takes no parameter and uses the client's conversion for the result.
			Execute(userId, "GiveTutorialChest", null, BackendPlayFabClient.ToTutorialChest, resultCallback);
		}

		public static void GivePlayerChest(string userId, string scriptPassword, Action<GivePlayerChestResult> resultCallback)
		{
			Execute(userId, "GivePlayerChest", new { Password = scriptPassword },
				data => new GivePlayerChestResult { chestSlotsJson = (string)data["ChestSlots"], chestIndex = (int)data["ChestIndex"] }, resultCallback);
		}

		public static void GivePlayerEngram(string userId, string scriptPassword, Action<GivePlayerEngramResult> resultCallback)
		{
			Execute(userId, "GivePlayerEngram", new { Password = scriptPassword },
				data => new GivePlayerEngramResult { engramName = (string)data["EngramName"] }, resultCallback);
		}

		/// <summary>
		/// Uses the engram result type, since this reward is answered as an engram name.
		/// </summary>
		public static void GivePlayerBattleRoyaleReward(string userId, string scriptPassword, Action<GivePlayerEngramResult> resultCallback)
		{
			Execute(userId, "GivePlayerBattleRoyaleReward", new { Password = scriptPassword },
				data => new GivePlayerEngramResult { engramName = (string)data["EngramName"] }, resultCallback);
		}

		/// <summary>
		/// There are two failure routes. A request that succeeded but whose script raised an error
		/// answers a new T with error true and the script's message. A failed request answers
		/// through the shared Failure helper. Otherwise FunctionResult is turned into a JObject and
		/// handed to convert.
		/// </summary>
		private static void Execute<T>(string userId, string functionName, object parameter, Func<JObject, T> convert, Action<T> resultCallback) where T : BackendResult, new()
		{
			PlayFabServerAPI.ExecuteCloudScript(new PFS.ExecuteCloudScriptServerRequest { PlayFabId = userId, FunctionName = functionName, FunctionParameter = parameter },
				result =>
				{
					if (result.Error != null)
					{
						Answer(resultCallback, new T { error = true, errorMessage = result.Error.Message });
						return;
					}
					Answer(resultCallback, convert(JObject.FromObject(result.FunctionResult)));
				},
				error => Answer(resultCallback, BackendPlayFabClient.Failure<T>(error)));
		}

		private static void LogError(PlayFabError error)
		{
			Debug.LogError("Backend: " + error.ErrorMessage);
		}

		/// <summary>
		/// Lets every public call accept a null callback.
		/// </summary>
		private static void Answer<T>(Action<T> callback, T result)
		{
			if (callback != null)
				callback(result);
		}
	}
}

// Stand-in for the PlayFab SDK's server API (PlayFab.PlayFabServerAPI), as a dedicated game server uses it:
// game server registration with tags and state, matchmaker tickets, title data and events, and player data.
// Each call is answered at once from the local backend state (Backend.cs) and calls back before it returns.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.Internal;
using PlayFab.ServerModels;

namespace PlayFab
{
	/// <summary>
	/// Reads and changes the same backend state as the client calls but needs no session and no
	/// developer secret key, unlike the SDK, whose server calls fail unless a DeveloperSecretKey is
	/// set. Its methods take no customData or extraHeaders arguments, which the SDK's server calls
	/// accept.
	/// </summary>
	public static class PlayFabServerAPI
	{
		/// <summary>A server registering again at the same host and port replaces its earlier registration.</summary>
		public static void RegisterGame (RegisterGameRequest request, Action<RegisterGameResponse> resultCallback, Action<PlayFabError> errorCallback)
		{
			Backend.Call (state => {
				if (request.ServerPort <= 0 || string.IsNullOrEmpty (request.ServerIPV4Address))
					throw new PlayFabException (PlayFabErrorCode.InvalidParams, "ServerIPV4Address and ServerPort are required");
				foreach (var stale in state.Games.Values.Where (g => g.ServerHost == request.ServerHost && g.Port == request.ServerPort).ToList ())
					state.Games.Remove (stale.LobbyId);
				var game = new GameState {
					LobbyId = state.NewId (), Build = request.Build, GameMode = request.GameMode, Region = request.Region,
					ServerHost = request.ServerHost, Port = request.ServerPort,
					IPV4 = request.ServerIPV4Address, IPV6 = request.ServerIPV6Address, DNS = request.ServerPublicDNSName,
					Tags = request.Tags != null ? new Dictionary<string, string> (request.Tags) : new Dictionary<string, string> ()
				};
				state.Games.Add (game.LobbyId, game);
				return new RegisterGameResponse { LobbyId = game.LobbyId };
			}, resultCallback, errorCallback);
		}

		public static void DeregisterGame (DeregisterGameRequest request, Action<EmptyResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Backend.Call (state => {
				state.Game (request.LobbyId);
				state.Games.Remove (request.LobbyId);
				return new EmptyResult ();
			}, resultCallback, errorCallback);
		}

		public static void SetGameServerInstanceTags (SetGameServerInstanceTagsRequest request, Action<EmptyResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Backend.Call (state => {
				state.Game (request.LobbyId).Tags = new Dictionary<string, string> (request.Tags ?? new Dictionary<string, string> ());
				return new EmptyResult ();
			}, resultCallback, errorCallback);
		}

		public static void SetGameServerInstanceState (SetGameServerInstanceStateRequest request, Action<EmptyResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Backend.Call (state => {
				state.Game (request.LobbyId).Closed = request.State == GameInstanceState.Closed;
				return new EmptyResult ();
			}, resultCallback, errorCallback);
		}

		/// <summary>A ticket is valid once, for the game it was handed out for.</summary>
		public static void RedeemMatchmakerTicket (RedeemMatchmakerTicketRequest request, Action<RedeemMatchmakerTicketResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Backend.Call (state => {
				var game = state.Game (request.LobbyId);
				string playerId;
				if (request.Ticket == null || !game.Tickets.TryGetValue (request.Ticket, out playerId) || !state.Players.ContainsKey (playerId))
					return new RedeemMatchmakerTicketResult { TicketIsValid = false, Error = "Ticket not found" };
				game.Tickets.Remove (request.Ticket);
				if (!game.PlayerIds.Contains (playerId))
					game.PlayerIds.Add (playerId);
				return new RedeemMatchmakerTicketResult { TicketIsValid = true, UserInfo = Backend.AccountInfo (state.Player (playerId)) };
			}, resultCallback, errorCallback);
		}

		public static void NotifyMatchmakerPlayerLeft (NotifyMatchmakerPlayerLeftRequest request, Action<EmptyResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Backend.Call (state => {
				state.Game (request.LobbyId).PlayerIds.Remove (request.PlayFabId);
				return new EmptyResult ();
			}, resultCallback, errorCallback);
		}

		public static void GetTitleData (GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Backend.Call (state => new GetTitleDataResult {
				Data = state.TitleData.Where (d => request.Keys == null || request.Keys.Contains (d.Key)).ToDictionary (d => d.Key, d => d.Value)
			}, resultCallback, errorCallback);
		}

		public static void SetTitleData (SetTitleDataRequest request, Action<EmptyResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Backend.Call (state => {
				if (request.Value == null)
					state.TitleData.Remove (request.Key);
				else
					state.TitleData [request.Key] = request.Value;
				return new EmptyResult ();
			}, resultCallback, errorCallback);
		}

		/// <summary>Kept in the state, the latest hundred.</summary>
		public static void WriteTitleEvent (WriteTitleEventRequest request, Action<EmptyResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Backend.Call (state => {
				state.Events.Add (new JObject {
					["EventName"] = request.EventName,
					["Timestamp"] = DateTime.UtcNow,
					["Body"] = request.Body != null ? JObject.FromObject (request.Body) : null
				});
				if (state.Events.Count > 100)
					state.Events.RemoveAt (0);
				return new EmptyResult ();
			}, resultCallback, errorCallback);
		}

		public static void GetFriendsList (ServerModels.GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Backend.Call (state => new GetFriendsListResult { Friends = Backend.Friends (state, state.Player (request.PlayFabId)) }, resultCallback, errorCallback);
		}

		public static void GetPlayerCombinedInfo (GetPlayerCombinedInfoRequest request, Action<GetPlayerCombinedInfoResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Backend.Call (state => new GetPlayerCombinedInfoResult {
				PlayFabId = request.PlayFabId,
				InfoResultPayload = Backend.Payload (state, state.Player (request.PlayFabId), request.InfoRequestParameters)
			}, resultCallback, errorCallback);
		}

		public static void UpdatePlayerStatistics (UpdatePlayerStatisticsRequest request, Action<EmptyResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Backend.Call (state => {
				var player = state.Player (request.PlayFabId);
				foreach (var statistic in request.Statistics ?? new List<StatisticUpdate> ())
					player.Statistics [statistic.StatisticName] = statistic.Value;
				return new EmptyResult ();
			}, resultCallback, errorCallback);
		}

		/// <summary>Runs one of the title's server rules (CloudScript.cs) for the given player.</summary>
		public static void ExecuteCloudScript (ExecuteCloudScriptServerRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			Backend.Call (state => CloudScript.Execute (state, state.Player (request.PlayFabId), request.FunctionName, request.FunctionParameter, false), resultCallback, errorCallback);
		}
	}
}

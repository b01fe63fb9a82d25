// Stand-in for the PlayFab SDK's server models (PlayFab.ServerModels): the requests a dedicated game server
// makes, answered by the local backend stand-in (PlayFabServerAPI.cs). Payloads shared with the client API
// (accounts, items, friends, cloud script results) use the PlayFab.ClientModels types.
using System.Collections.Generic;
using PlayFab.ClientModels;

namespace PlayFab.ServerModels
{
	/// <summary>
	/// Holds only data: every type is a set of public fields with no checks, and the server calls
	/// read the requests and fill the results directly.
	/// </summary>
	public enum GameInstanceState { Open, Closed }

	public class RegisterGameRequest
	{
		public string Build;
		public string GameMode;
		public Region Region;
		public string ServerHost;
		public int ServerPort;
		public string ServerIPV4Address;
		public string ServerIPV6Address;
		public string ServerPublicDNSName;
		public Dictionary<string, string> Tags;
	}
	public class RegisterGameResponse { public string LobbyId; }

	public class DeregisterGameRequest { public string LobbyId; }
	public class SetGameServerInstanceTagsRequest { public string LobbyId; public Dictionary<string, string> Tags; }
	public class SetGameServerInstanceStateRequest { public string LobbyId; public GameInstanceState State; }

	public class RedeemMatchmakerTicketRequest { public string LobbyId; public string Ticket; }
	public class RedeemMatchmakerTicketResult { public bool TicketIsValid; public string Error; public UserAccountInfo UserInfo; }
	public class NotifyMatchmakerPlayerLeftRequest { public string LobbyId; public string PlayFabId; }

	public class GetTitleDataRequest { public List<string> Keys; }
	public class GetTitleDataResult { public Dictionary<string, string> Data; }
	public class SetTitleDataRequest { public string Key; public string Value; }

	public class WriteTitleEventRequest { public string EventName; public Dictionary<string, object> Body; }

	public class GetFriendsListRequest { public string PlayFabId; }
	public class GetPlayerCombinedInfoRequest { public string PlayFabId; public GetPlayerCombinedInfoRequestParams InfoRequestParameters; }
	public class GetPlayerCombinedInfoResult { public string PlayFabId; public GetPlayerCombinedInfoResultPayload InfoResultPayload; }

	public class ExecuteCloudScriptServerRequest { public string PlayFabId; public string FunctionName; public object FunctionParameter; }

	public class UpdatePlayerStatisticsRequest { public string PlayFabId; public List<StatisticUpdate> Statistics; }
	public class StatisticUpdate { public string StatisticName; public int Value; }

	public class EmptyResult { }
}

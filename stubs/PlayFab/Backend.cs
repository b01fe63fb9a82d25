// Stand-in for the PlayFab service (the game's backend): plain state kept in one JSON file, so that a client
// process and a dedicated server process on this machine share accounts, inventories and game servers.
// PlayFabSettings.StateFilePath (env PLAYFAB_STATE_FILE, default <temp>/tankgame-playfab-state.json) names it;
// the title's starting data (title data, catalog, stores, news) is read from TitleData.json beside this file
// (copied next to the binaries; env PLAYFAB_TITLE_DATA_FILE names another). Every call reads, changes and
// writes the state under a file lock and answers from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;

namespace PlayFab
{
	/// <summary>
	/// Codes are numbered in declaration order from 0, unlike the PlayFab SDK's enum, where each
	/// code carries the service's own number.
	/// </summary>
	public enum PlayFabErrorCode
	{
		Unknown, ServiceUnavailable, NotAuthenticated, AccountNotFound, InvalidParams, NameNotAvailable,
		ItemNotFound, StoreNotFound, InsufficientFunds, WrongPrice, GameNotFound, InvalidReceipt,
		InvalidGoogleToken, LinkedAccountAlreadyClaimed, CloudScriptNotFound, CloudScriptError
	}

	public class PlayFabError
	{
		public int HttpCode;
		public PlayFabErrorCode Error;
		public string ErrorMessage;

		public string GenerateErrorReport () { return Error + ": " + ErrorMessage; }
	}

	public static class PlayFabSettings
	{
		public static string StateFilePath = Environment.GetEnvironmentVariable ("PLAYFAB_STATE_FILE") ??
			Path.Combine (Path.GetTempPath (), "tankgame-playfab-state.json");
		public static string TitleDataFilePath = Environment.GetEnvironmentVariable ("PLAYFAB_TITLE_DATA_FILE") ??
			Path.Combine (AppContext.BaseDirectory, "PlayFab", "TitleData.json");
	}
}

namespace PlayFab.Internal
{
	class PlayFabException : Exception
	{
		public readonly PlayFabErrorCode code;
		public PlayFabException (PlayFabErrorCode code, string message) : base (message) { this.code = code; }
	}

	class PlayerState
	{
		public string Id;
		public string DisplayName;
		public List<string> DeviceIds = new List<string> ();
		public List<string> GoogleIds = new List<string> ();
		/// <summary>Friend id to tags: "requester" (we asked), "requestee" (they asked), "confirmed".</summary>
		public Dictionary<string, List<string>> Friends = new Dictionary<string, List<string>> ();
		public Dictionary<string, string> Data = new Dictionary<string, string> ();
		public List<ItemInstance> Inventory = new List<ItemInstance> ();
		public Dictionary<string, int> Currencies = new Dictionary<string, int> ();
		public Dictionary<string, int> Statistics = new Dictionary<string, int> ();
		public List<MembershipModel> Memberships = new List<MembershipModel> ();
		public string PushToken;

		public int Currency (string code) { int v; Currencies.TryGetValue (code, out v); return v; }
		public void AddCurrency (string code, int amount) { Currencies [code] = Currency (code) + amount; }
		public string GetData (string key) { string v; Data.TryGetValue (key, out v); return v; }
	}

	class GameState
	{
		public string LobbyId, Build, GameMode, ServerHost, IPV4, IPV6, DNS;
		public Region Region;
		public int Port;
		public bool Closed;
		public Dictionary<string, string> Tags = new Dictionary<string, string> ();
		public List<string> PlayerIds = new List<string> ();
		/// <summary>Matchmaker tickets handed out for this game and not yet redeemed: ticket to player id.</summary>
		public Dictionary<string, string> Tickets = new Dictionary<string, string> ();
	}

	class TitleState
	{
		public int NextId;
		public Dictionary<string, string> TitleData = new Dictionary<string, string> ();
		public Dictionary<string, PlayerState> Players = new Dictionary<string, PlayerState> ();
		public Dictionary<string, GameState> Games = new Dictionary<string, GameState> ();
		public List<JObject> Events = new List<JObject> ();

		public string NewId () { return (++NextId).ToString ("X8") + Backend.random.Next ().ToString ("X8"); }

		public PlayerState Player (string id)
		{
			PlayerState player;
			if (id == null || !Players.TryGetValue (id, out player))
				throw new PlayFabException (PlayFabErrorCode.AccountNotFound, "User not found");
			return player;
		}

		public GameState Game (string lobbyId)
		{
			GameState game;
			if (lobbyId == null || !Games.TryGetValue (lobbyId, out game))
				throw new PlayFabException (PlayFabErrorCode.GameNotFound, "Game not found: " + lobbyId);
			return game;
		}

		/// <summary>A title data value as JSON; a value that is no JSON is a plain string.</summary>
		public JToken TitleJson (string key)
		{
			string value;
			if (!TitleData.TryGetValue (key, out value) || string.IsNullOrEmpty (value))
				return null;
			try
			{
				return JToken.Parse (value);
			}
			catch (JsonReaderException)
			{
				return new JValue (value);
			}
		}
	}

	class CatalogItem
	{
		public string ItemId;
		public string ItemClass;
		public JObject CustomData;
		public Dictionary<string, int> BundledVirtualCurrencies;
	}

	/// <summary>The title's fixed data: starting title data, catalog, stores, news and starting currencies.</summary>
	class TitleFile
	{
		/// <summary>Starting title data; values that are not strings are kept as their JSON text.</summary>
		public Dictionary<string, JToken> TitleData = new Dictionary<string, JToken> ();
		public List<CatalogItem> Catalog = new List<CatalogItem> ();
		public Dictionary<string, List<StoreItem>> Stores = new Dictionary<string, List<StoreItem>> ();
		public List<TitleNewsItem> News = new List<TitleNewsItem> ();
		public Dictionary<string, int> StartingCurrencies = new Dictionary<string, int> ();
		/// <summary>Statistic name to its reset period: "Day", "Week" or "Month".</summary>
		public Dictionary<string, string> StatisticResets = new Dictionary<string, string> ();

		public CatalogItem Item (string itemId)
		{
			var item = Catalog.Find (i => i.ItemId == itemId);
			if (item == null)
				throw new PlayFabException (PlayFabErrorCode.ItemNotFound, "Item not in catalog: " + itemId);
			return item;
		}
	}

	static class Backend
	{
		internal static readonly Random random = new Random ();
		static readonly JsonSerializerSettings _json = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
		static TitleFile _title;
		static string _titlePath;

		internal static TitleFile title
		{
			get
			{
				if (_title == null || _titlePath != PlayFabSettings.TitleDataFilePath)
				{
					_titlePath = PlayFabSettings.TitleDataFilePath;
					_title = File.Exists (_titlePath) ?
						JsonConvert.DeserializeObject<TitleFile> (File.ReadAllText (_titlePath)) : new TitleFile ();
				}
				return _title;
			}
		}

		internal static long NowMS { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds (); } }

		/// <summary>Runs one call against the state under the file lock and writes the state back.</summary>
		internal static T Run<T> (Func<TitleState, T> call)
		{
			var path = PlayFabSettings.StateFilePath;
			var directory = Path.GetDirectoryName (Path.GetFullPath (path));
			Directory.CreateDirectory (directory);
			using (var stream = Lock (path))
			{
				TitleState state;
				var text = new StreamReader (stream).ReadToEnd ();
				if (string.IsNullOrWhiteSpace (text))
					state = new TitleState { TitleData = title.TitleData.ToDictionary (d => d.Key,
						d => d.Value.Type == JTokenType.String ? (string)d.Value : d.Value.ToString (Formatting.None)) };
				else
					state = JsonConvert.DeserializeObject<TitleState> (text);
				var result = call (state);
				var bytes = new System.Text.UTF8Encoding (false).GetBytes (JsonConvert.SerializeObject (state, Formatting.Indented, _json));
				stream.SetLength (0);
				stream.Position = 0;
				stream.Write (bytes, 0, bytes.Length);
				return result;
			}
		}

		static FileStream Lock (string path)
		{
			for (int attempt = 0; ; attempt++)
			{
				try
				{
					return new FileStream (path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
				}
				catch (IOException) when (attempt < 500)
				{
					// Another process holds the state: wait for it.
					Thread.Sleep (10);
				}
			}
		}

		/// <summary>Answers a call: the result callback with the answer, or the error callback with what failed.</summary>
		internal static void Call<T> (Func<TitleState, T> call, Action<T> resultCallback, Action<PlayFabError> errorCallback)
		{
			// The result or error callback runs before Call returns, unlike PlayFab's client API,
			// whose callbacks come later, once the web request completes.
			T result = default (T);
			PlayFabError error = null;
			try
			{
				result = Run (call);
			}
			catch (PlayFabException e)
			{
				error = new PlayFabError { HttpCode = 400, Error = e.code, ErrorMessage = e.Message };
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is JsonException)
			{
				error = new PlayFabError { HttpCode = 503, Error = PlayFabErrorCode.ServiceUnavailable, ErrorMessage = e.Message };
			}
			if (error != null)
			{
				if (errorCallback != null)
					errorCallback (error);
			}
			else if (resultCallback != null)
				resultCallback (result);
		}

		internal static GetPlayerCombinedInfoResultPayload Payload (TitleState state, PlayerState player, GetPlayerCombinedInfoRequestParams p)
		{
			p = p ?? new GetPlayerCombinedInfoRequestParams ();
			var payload = new GetPlayerCombinedInfoResultPayload ();
			if (p.GetUserAccountInfo)
				payload.AccountInfo = AccountInfo (player);
			if (p.GetTitleData)
				payload.TitleData = new Dictionary<string, string> (state.TitleData);
			if (p.GetUserData)
			{
				payload.UserData = new Dictionary<string, UserDataRecord> ();
				// Only Value is filled in, so LastUpdated keeps its default, where PlayFab reports
				// when the key was last written.
				foreach (var pair in player.Data)
					payload.UserData.Add (pair.Key, new UserDataRecord { Value = pair.Value });
			}
			if (p.GetUserInventory)
				payload.UserInventory = Clone (player.Inventory);
			if (p.GetUserVirtualCurrency)
				payload.UserVirtualCurrency = new Dictionary<string, int> (player.Currencies);
			if (p.GetPlayerProfile)
				payload.PlayerProfile = Profile (player);
			return payload;
		}

		internal static UserAccountInfo AccountInfo (PlayerState player)
		{
			return new UserAccountInfo {
				PlayFabId = player.Id,
				TitleInfo = new UserTitleInfo { DisplayName = player.DisplayName },
				AndroidDeviceInfo = player.DeviceIds.Count > 0 ? new UserAndroidDeviceInfo { AndroidDeviceId = player.DeviceIds [0] } : null,
				GoogleInfo = player.GoogleIds.Count > 0 ? new UserGoogleInfo { GoogleId = player.GoogleIds [0] } : null
			};
		}

		internal static PlayerProfileModel Profile (PlayerState player)
		{
			return new PlayerProfileModel {
				PlayerId = player.Id,
				DisplayName = player.DisplayName,
				Memberships = player.Memberships.FindAll (m => m.MembershipExpiration > DateTime.UtcNow)
			};
		}

		internal static List<FriendInfo> Friends (TitleState state, PlayerState player)
		{
			var friends = new List<FriendInfo> ();
			foreach (var pair in player.Friends)
			{
				PlayerState friend;
				state.Players.TryGetValue (pair.Key, out friend);
				friends.Add (new FriendInfo {
					FriendPlayFabId = pair.Key,
					TitleDisplayName = friend != null ? friend.DisplayName : null,
					Tags = new List<string> (pair.Value)
				});
			}
			return friends;
		}

		internal static T Clone<T> (T value)
		{
			return JsonConvert.DeserializeObject<T> (JsonConvert.SerializeObject (value));
		}
	}
}

// Backend, social, matchmaking and start-up jobs, driven through the game's own code with the PlayFab
// stand-in keeping its state in a fresh file per test. Each test runs in a process of its own (a load
// context of its own, see TankClient): the game builds its statics once per process (the UI updaters
// subscribed to the local user, the matchmaker's scene listener, the lists of loaded assets), and those
// an earlier test built would hold its destroyed assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using BackendPlatform.Client;
using BackendPlatform.Server;
using Game;
using Game.Matchmaking;
using Newtonsoft.Json.Linq;
using PlayFab;
using Social;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utilities.Networking;
using Xunit;
using PFS = PlayFab.ServerModels;

public partial class BackendTests
{
	/// <summary>
	/// PlayerPrefs key for the device id. LogIn writes it before each device login, and in these
	/// tests each distinct value leads to a separate backend player, while the same value leads
	/// back to the same one.
	/// </summary>
	const string _deviceIdKey = "BackendDeviceId";

	/// <summary>In the test runner: runs the calling test in a process of its own and returns true.</summary>
	static bool RunElsewhere ([CallerMemberName] string test = null)
	{
		// The test runner loads this assembly into the default context, so only there is the test
		// handed off. Inside TankClient's own context this returns false and the caller goes on to
		// run its body.
		if (AssemblyLoadContext.GetLoadContext (typeof (BackendTests).Assembly) != AssemblyLoadContext.Default)
			return false;
		// TankClient runs the named test of BackendTests in its own context, and Unload is in a
		// finally so that context is released even when Run throws; true tells the caller to skip
		// its own body.
		var process = new TankClient ();
		try { process.Run ("BackendTests", test); }
		finally { process.Unload (); }
		return true;
	}

	/// <summary>
	/// Fresh backend state and the first scene started as the player starts it. The backend's title is the
	/// shipped one without the catalogue's tanks: this client holds no tank assets, which the store would show.
	/// </summary>
	static List<string> Begin (string scene = "Menu", Action populate = null)
	{
		// Reset comes before anything else, so the new state file and title data below are not
		// mixed with what an earlier test left.
		Host.Reset ();
		// A GUID in "N" form (32 hex digits) gives each test its own state file, so the backend
		// starts empty every time.
		PlayFabSettings.StateFilePath = Path.Combine (Path.GetTempPath (), "backend-test-" + Guid.NewGuid ().ToString ("N") + ".json");
		// The shipped title file is read before TitleDataFilePath is reassigned below; it is never
		// written, and only the copy next to the state file loses the items whose ItemClass is
		// "Tank".
		var title = JObject.Parse (File.ReadAllText (PlayFabSettings.TitleDataFilePath));
		title["Catalog"] = new JArray (title["Catalog"].Where (item => (string)item["ItemClass"] != "Tank"));
		PlayFabSettings.TitleDataFilePath = PlayFabSettings.StateFilePath + ".title.json";
		File.WriteAllText (PlayFabSettings.TitleDataFilePath, title.ToString ());
		var loaded = new List<string> ();
		// Subscribed before Host.Start so the first scene's load is recorded too; the list keeps
		// load order, as the boot test checks with Main, Garage, Menu.
		SceneManager.sceneLoaded += (loadedScene, mode) => loaded.Add (loadedScene.name);
		Host.Start (scene, populate ?? (() => { }));
		return loaded;
	}

	static string LogIn (string device)
	{
		// The login finishes within DeviceLogIn, since loggedIn is asserted with no frames run;
		// calling this again with the same device returns the same playerId.
		PlayerPrefs.SetString (_deviceIdKey, device);
		SocialUser.localUser.Reset ();
		SocialUser.localUser.DeviceLogIn ();
		Assert.True (SocialUser.localUser.loggedIn);
		return SocialUser.localUser.playerId;
	}

	static void SetTitleData (string key, string value)
	{
		// A null success callback; any backend error fails the test at once.
		PlayFabServerAPI.SetTitleData (new PFS.SetTitleDataRequest { Key = key, Value = value }, null, e => Assert.Fail (e.ErrorMessage));
	}

	/// <summary>An empty game of the region whose server no ping reaches.</summary>
	static void RegisterUnreachableGame (int port, string region)
	{
		// Build matches the client's compatibility version and CustomRegion names the region, so
		// the matchmaker counts this game; the .invalid domain never resolves, so no ping reaches
		// it.
		PlayFabServerAPI.RegisterGame (new PFS.RegisterGameRequest {
			Build = BuildSettings.settings.serverCompatabilityVersion, GameMode = "Standard", ServerHost = "far", ServerPort = port,
			ServerIPV4Address = "unreachable.invalid", ServerPublicDNSName = "unreachable.invalid",
			Tags = new Dictionary<string, string> { { "CustomRegion", region }, { "Map", "Map_07" } }
		}, null, e => Assert.Fail (e.ErrorMessage));
	}

	[Fact]
	public void ClientBootLoadsGarageAndMenuDropsOverlayAndReloadsOnReset ()
	{
		if (RunElsewhere ()) return;
		GameObject overlay = null;
		var loaded = Begin ("Main", () => {
			overlay = new GameObject ("Overlay");
			new GameObject ("Main").AddComponent<Main> ().overlay = overlay;
		});
		// Five frames are enough for Main to load Garage and then Menu; a destroyed Unity object
		// compares equal to null, which is how the dropped overlay is checked.
		Host.Frames (5);
		Assert.Equal (new[] { "Main", "Garage", "Menu" }, loaded);
		Assert.True (overlay == null);

		// Resetting the local user makes the game go back to Main within two frames.
		SocialUser.localUser.Reset ();
		Host.Frames (2);
		Assert.Equal ("Main", loaded.Last ());
	}

	[Fact]
	public void ServerBootLoadsItsMapWithTitleDataAndTagsOnlyWhenTagged ()
	{
		if (RunElsewhere ()) return;
		var loaded = Begin ("Server", () => new GameObject ("ServerLoader").AddComponent<ServerLoader> ());
		Environment.SetEnvironmentVariable ("SERVER_HOST_PORT", "7791");
		Environment.SetEnvironmentVariable ("SERVER_HOST_REGION", "EUWest");
		// Title data is written before any frame runs, so the loader's request finds the maps and
		// maxPlayers entries.
		SetTitleData ("maps", "[\"Map_05\"]");
		SetTitleData ("maxPlayers", "12");
		Host.Frames (3);

		Assert.Equal (12, TankPartyServerVars.vars.maxPlayers);
		Assert.Equal ("Map_05", loaded.Last ());
		Assert.Equal (NetworkTransportManagerState.Server, NetworkTransportManager.configuration.state);
		Assert.Equal (7791, NetworkTransportManager.configuration.port);
		// GetCurrentGames is a client call, so a viewer logs in first; Single also asserts that
		// exactly one game is registered.
		LogIn ("viewer");
		PlayFab.ClientModels.GameInfo game = null;
		PlayFabClientAPI.GetCurrentGames (new PlayFab.ClientModels.CurrentGamesRequest (), r => game = r.Games.Single (), e => Assert.Fail (e.ErrorMessage));
		Assert.Equal ("Map_05", game.Tags ["Map"]);
		Assert.Equal ("EUWest", game.Tags ["CustomRegion"]);
		Assert.Equal ("127.0.0.1", game.ServerIPV4Address);
		Assert.Equal (7791, game.ServerPort);

		// The backend no longer knows this server: tagging fails and no map is loaded.
		BackendServerAPI.DeregisterServer ();
		// The list and the transport configuration are cleared so the asserts below see only what
		// this second loader does.
		loaded.Clear ();
		NetworkTransportManager.configuration = default (NetworkTransportManagerConfiguration);
		var loader = new GameObject ("Loader");
		// Adding the loader to an inactive object keeps its lifecycle methods from running, so
		// only the title-data path called next is exercised.
		loader.SetActive (false);
		loader.AddComponent<TestServerLoader> ().ReceiveTitleData (new Dictionary<string, string> ());
		Host.Frames (2);
		Assert.Empty (loaded);
		Assert.Equal (NetworkTransportManagerState.Unknown, NetworkTransportManager.configuration.state);
		// Environment variables belong to the whole OS process, not to the load context, so they
		// are cleared for the tests that follow.
		Environment.SetEnvironmentVariable ("SERVER_HOST_PORT", null);
		Environment.SetEnvironmentVariable ("SERVER_HOST_REGION", null);
	}

	class TestServerLoader : ServerLoader
	{
		/// <summary>
		/// Gives the test a direct way into ServerLoader's OnReceivedTitleData, without going
		/// through its own start-up.
		/// </summary>
		public void ReceiveTitleData (Dictionary<string, string> data) { OnReceivedTitleData (data); }
	}

	[Fact]
	public void LoginTakesTheDevicePathWhenGooglePlayFailsAndCopiesThePlayer ()
	{
		if (RunElsewhere ()) return;
		Begin ();
		var id = LogIn ("device-1");
		SocialUser.localUser.Reset ();
		PlayerPrefs.SetInt ("GooglePlayGamesLoggedIn", 1);
		var events = new List<string> ();
		SocialUser.localUser.onLogInSuccess += () => events.Add ("login");
		SocialUser.localUser.onInventoryRefreshed += () => events.Add ("inventory");
		SocialUser.localUser.onCurrencyRefreshed += () => events.Add ("currency");
		SocialUser.localUser.Initialize ();
		Host.Frames (2);

		Assert.True (SocialUser.localUser.loggedIn);
		Assert.Equal (id, SocialUser.localUser.playerId);
		Assert.True (SocialUser.localUser.linkedWithDevice);
		Assert.Contains ("MatchmakingSettings", SocialUser.localUser.titleData.Keys);
		Assert.Equal (100, SocialUser.localUser.currencies ["CN"]);
		// Intersect keeps the order of the first sequence and drops other event names and repeats,
		// so this checks that login, inventory and currency fired in that order.
		Assert.Equal (new[] { "login", "inventory", "currency" }, events.Intersect (new[] { "login", "inventory", "currency" }));
	}

	[Fact]
	public void LoginReportsTheBackendsErrorOrAMissingAccount ()
	{
		if (RunElsewhere ()) return;
		Begin ();
		// No account was ever made for this device, so Initialize reports a missing account right
		// away, with no frames run.
		PlayerPrefs.SetString (_deviceIdKey, "unknown-device");
		bool noAccount = false;
		string failure = null;
		SocialUser.localUser.onGooglePlayLoginFailed += () => noAccount = true;
		SocialUser.localUser.onLogInFailure += text => failure = text;
		SocialUser.localUser.Initialize ();
		Assert.True (noAccount);
		Assert.False (SocialUser.localUser.loggedIn);

		// Pointing the state file at a directory makes the backend call fail, and that failure
		// must reach onLogInFailure.
		PlayFabSettings.StateFilePath = Path.GetTempPath ();
		SocialUser.localUser.DeviceLogIn ();
		Assert.False (string.IsNullOrEmpty (failure));
		Assert.False (SocialUser.localUser.loggedIn);
	}

	[Fact]
	public void SetNameChangesTheBackendNameOrReportsWhyNot ()
	{
		if (RunElsewhere ()) return;
		Begin ();
		LogIn ("other");
		// Another player claims "Taken" first, so the later rename to it collides.
		Assert.True (SocialUser.localUser.SetName ("Taken", null));
		LogIn ("me");
		int changed = 0;
		SocialUser.localUser.onNameChanged += () => changed++;
		bool ok = false;
		Assert.True (SocialUser.localUser.SetName ("Tanker", (success, error) => ok = success));
		Assert.True (ok);
		Assert.Equal (1, changed);
		// Logging in again reads the name back from the backend instead of from what SetName set
		// locally.
		LogIn ("me");
		Assert.Equal ("Tanker", SocialUser.localUser.name);

		string refusal = null;
		// An empty name is refused before any request, so SetName returns false; "Taken" is sent,
		// so it returns true, and the refusal comes back through the callback.
		Assert.False (SocialUser.localUser.SetName ("", null));
		Assert.True (SocialUser.localUser.SetName ("Taken", (success, error) => refusal = success ? null : error));
		Assert.False (string.IsNullOrEmpty (refusal));
		Assert.Equal ("Tanker", SocialUser.localUser.name);
	}

	[Fact]
	public void FriendRequestIsReceivedAcceptedListedAndUnfriended ()
	{
		if (RunElsewhere ()) return;
		Begin ();
		// b logs in first only to get its id; after the second call a is the current user.
		var b = LogIn ("b");
		var a = LogIn ("a");
		SocialUser.localUser.SendFriendRequest (b);
		Assert.Equal (SocialUserFriendStatus.SentRequest, SocialUser.localUser.friends [b].friendStatus);

		LogIn ("b");
		var friend = SocialUser.localUser.friends [a];
		Assert.Equal (SocialUserFriendStatus.ReceievedRequest, friend.friendStatus);
		friend.AcceptFriendRequest ();
		Assert.Equal (SocialUserFriendStatus.Friends, friend.friendStatus);
		// b sees a as offline, since a is not the logged-in user.
		Assert.Equal (SocialUserOnlineStatus.Offline, friend.onlineStatus);

		LogIn ("a");
		Assert.Equal (SocialUserFriendStatus.Friends, SocialUser.localUser.friends [b].friendStatus);
		SocialUser.localUser.friends [b].Unfriend ();
		Assert.Equal (0, SocialUser.localUser.friends.count);
	}

	[Fact]
	public void LeaderboardsAreFetchedOnLogin ()
	{
		if (RunElsewhere ()) return;
		Begin ();
		var low = LogIn ("low");
		var high = LogIn ("high");
		foreach (var pair in new[] { Tuple.Create (low, 3), Tuple.Create (high, 9) })
			PlayFabServerAPI.UpdatePlayerStatistics (new PFS.UpdatePlayerStatisticsRequest {
				PlayFabId = pair.Item1, Statistics = new List<PFS.StatisticUpdate> { new PFS.StatisticUpdate { StatisticName = "Kills", Value = pair.Item2 } }
			}, null, e => Assert.Fail (e.ErrorMessage));
		int refreshed = 0;
		// Assignment, not +=, so only this counter is called.
		Leaderboard.onLeaderboardsRefreshed = () => refreshed++;

		LogIn ("low");
		Assert.True (refreshed > 0);
		var board = Leaderboard.leaderboards.Single ();
		// The board is ordered by score, highest first: high with 9 before low with 3.
		Assert.Equal (new[] { high, low }, board.usersList.Select (u => u.playerId));
		Assert.Equal (9, board [0].score);
	}

	[Fact]
	public void MatchmakerTicketLeadsToTheRegisteredServerWhichAcceptsOnlyThatTicket ()
	{
		if (RunElsewhere ()) return;
		Begin ();
		SetTitleData ("MatchmakingSettings", "{\"CustomMatchmakingEnabled\": 1, \"MaxPlayersPerServer\": 64, \"MinPreferredPlayersPerServer\": 10, \"MaxPreferredPlayersPerServer\": 52, \"AvailablePlayersPaddingPerServer\": 5, \"MaxAttemptedMatches\": 3, \"MaxJoinAttempts\": 3}");
		// The port is read while StartServer runs, and is cleared straight after.
		Environment.SetEnvironmentVariable ("SERVER_HOST_PORT", "7792");
		bool tagged = false;
		string lobbyId = null;
		BackendServerAPI.StartServer (lobby => BackendServerAPI.SetGameServerInstanceTags (
			new Dictionary<string, string> { { "Map", "Map_07" }, { "CustomRegion", "USEast" }, { "ServerHostName", "localhost" } }, ok => { tagged = ok; lobbyId = lobby; }));
		Environment.SetEnvironmentVariable ("SERVER_HOST_PORT", null);
		Assert.True (tagged);
		var player = LogIn ("player");

		Matchmaker.Ticket ticket = null;
		string failure = null;
		Matchmaker.GetBestTicket (t => ticket = t, e => failure = e);
		// Frames run until either callback fires, at most 2000 of them.
		for (int i = 0; i < 2000 && ticket == null && failure == null; i++)
			Host.Frame ();
		Assert.Null (failure);
		Assert.Equal ("127.0.0.1", ticket.ipV4);
		Assert.Equal (7792, ticket.port);
		Assert.Equal ("Map_07", ticket.map);

		BackendPlatform.ServerModels.AddPlayerResult made = null, real = null;
		// Each callback has run by the next line; a ticket the matchmaker never issued is refused,
		// while the real one maps back to the player who asked.
		BackendServerAPI.AddPlayer ("made-up", r => made = r);
		BackendServerAPI.AddPlayer (ticket.ticket, r => real = r);
		Assert.False (made.validPlayer);
		Assert.True (real.validPlayer);
		Assert.Equal (player, real.playerId);

		// Three emptier games take the region's pings; the game a friend plays in, never pinged, is still joined.
		foreach (var port in new[] { 7794, 7795, 7796 })
			RegisterUnreachableGame (port, "USEast");
		LogIn ("friend");
		// Logging in as a new player starts a refresh of the game list; waiting for it to end, at
		// most 600 frames, lets the next lookup by lobbyId find the game.
		for (int i = 0; i < 600 && Matchmaker.refreshing; i++)
			Host.Frame ();
		ticket = null;
		Matchmaker.games[lobbyId].GetTicket (t => ticket = t, e => failure = e);
		for (int i = 0; i < 2000 && ticket == null && failure == null; i++)
			Host.Frame ();
		Assert.Null (failure);
		Assert.Equal (7792, ticket.port);
		BackendServerAPI.DeregisterServer ();
	}

	[Fact]
	public void MatchmakerReportsFailureWhenNoGameOfTheRegionAnswers ()
	{
		if (RunElsewhere ()) return;
		Begin ();
		// Settings that leave the limits out keep their defaults: both games are tried.
		SetTitleData ("MatchmakingSettings", "{\"CustomMatchmakingEnabled\": 1}");
		RegisterUnreachableGame (7794, "Far");
		RegisterUnreachableGame (7795, "Far");
		LogIn ("player");
		for (int i = 0; i < 600 && Matchmaker.refreshing; i++)
			Host.Frame ();

		Matchmaker.Ticket ticket = null;
		string failure = null;
		Matchmaker.GetBestTicket (t => ticket = t, e => failure = e, "Far");
		for (int i = 0; i < 2000 && ticket == null && failure == null; i++)
			Host.Frame ();
		Assert.Null (ticket);
		// Both unreachable games fail, and the message sums this up for the region.
		Assert.Equal ("All games in region failed: Server Unreachable", failure);
	}

	[Fact]
	public void ServerShutdownClosesTheServerBeforeItsHourAndDeregistersItAtTheHour ()
	{
		if (RunElsewhere ()) return;
		// The restart is the next full hour (UTC), always within the hour that the server closes before it.
		Environment.SetEnvironmentVariable ("SERVER_RESTART_TIME_UTC", ((DateTime.UtcNow.Hour + 1) % 24).ToString ());
		int port;
		// Binding to port 0 lets the system pick a free UDP port; the socket is disposed so the
		// server can bind that port itself.
		using (var socket = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) {
			socket.Bind (new IPEndPoint (IPAddress.Loopback, 0));
			port = ((IPEndPoint)socket.LocalEndPoint).Port;
		}
		// Set before Begin, so the scene's objects find a server configuration when they start.
		NetworkTransportManager.configuration = NetworkTransportManagerConfiguration.GetServerConfiguration (port);
		ServerShutdown shutdown = null;
		Begin ("Map_02", () => {
			new GameObject ("AudioListener").AddComponent<AudioListener> ();
			shutdown = new GameObject ("ServerShutdown").AddComponent<ServerShutdown> ();
			// 3660 seconds is 61 minutes, longer than the at most 60 minutes left before the
			// restart, so this window has already begun by the first frames.
			shutdown.deregisterBuffer = 3660f;
			var world = new GameObject ("NetworkWorld");
			// The world stays inactive until the grid provider has its settings, then is activated
			// with both components in place.
			world.SetActive (false);
			world.AddComponent<NetworkWorldCenterProviderGrid> ().settings = Resources.Load<GridVisibilitySettings> ("GridVisibilitySettings");
			world.AddComponent<NetworkWorld> ();
			world.SetActive (true);
		});
		BackendServerAPI.StartServer (lobby => { });
		LogIn ("player");
		// Returns -1 if the callback never ran.
		Func<int> listed = () => {
			int games = -1;
			PlayFabClientAPI.GetCurrentGames (new PlayFab.ClientModels.CurrentGamesRequest (), r => games = r.Games.Count, e => Assert.Fail (e.ErrorMessage));
			return games;
		};
		Assert.Equal (1, listed ());

		Host.Frames (2);
		Assert.True (shutdown.timeUntilShutdown.TotalMinutes <= 60);
		Assert.Equal (0, listed ());
		Assert.NotNull (BackendServerAPI.lobbyId);

		// The hour comes: the clock is the real one, so the shutdown time is moved to now rather than waited for.
		typeof (ServerShutdown).GetProperty ("shutdownTime").SetValue (shutdown, DateTime.UtcNow);
		Host.Frame ();
		Assert.Null (BackendServerAPI.lobbyId);
		Assert.Empty (Host.exceptions);
		Environment.SetEnvironmentVariable ("SERVER_RESTART_TIME_UTC", null);
		Host.Reset ();
	}
}

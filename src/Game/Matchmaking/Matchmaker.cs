/*
 * Finds a game server and gets a join ticket for it on the client. If custom matchmaking is off, a
 * setting read from title data at login, GetBestTicket hands the request to the backend's
 * Matchmake call. If it is on, RefreshAllRegions fetches every listed game and groups the games by
 * their region tag into Region objects. It then pings a few games per region through coroutines on
 * a persistent MatchmakerSceneListener and takes the region with the lowest ping as the default. A
 * ticket request waits for any region-wide refresh, refreshes its chosen region (at most every 20
 * seconds), sorts that region's games by friends, population and ping, and asks the games in order
 * until one gives a ticket or a limit is reached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using BackendPlatform.Client;
using BackendPlatform.ClientModels;
using PlayFab.ClientModels;
using Utilities;
using Social;

namespace Game.Matchmaking
{
    /// <summary>
    /// Component that gives the static Matchmaker and its nested classes an object to run
    /// coroutines on; both members forward to MonoBehaviour.
    /// </summary>
    public class MatchmakerSceneListener : MonoBehaviour
    {
        public new Coroutine StartCoroutine(IEnumerator routine)
        {
            return base.StartCoroutine(routine);
        }

        public new void StopAllCoroutines()
        {
            base.StopAllCoroutines();
        }
    }

    public static class Matchmaker
    {
        /// <summary>
        /// Connection details handed to the success callback; map is null on the backend Matchmake
        /// path.
        /// </summary>
        public class Ticket
        {
            public string ipV4;
            public string ipV6;
            public string dns;
            public int port;
            public string ticket;
            public string map;
        }

        /// <summary>
        /// Holds the games carrying one region tag and is also the comparer used to sort them.
        /// </summary>
        public class Region : IComparer<Game>
        {
            const int _maxFailedPings = 3;
            /// <summary>
            /// Number of games pinged when CalculateBestPing estimates the region's ping.
            /// </summary>
            const int _bestPingedGames = 3;

            public string name;
            public List<Game> games;

            /// <summary>
            /// Set by UpdateFriends and read by Compare; when true, servers with few players sort
            /// ahead of the population bands.
            /// </summary>
            bool _prioritizeLowPopulationServers;

            public int ping
            {
                get;
                private set;
            }

            /// <summary>
            /// True while Refresh is waiting for FinishRefresh or while CalculateBestPing runs;
            /// DelayedGetBestTicket and CalculateRegionPings poll it.
            /// </summary>
            public bool refreshing
            {
                get;
                private set;
            }

            public DateTime nextAvailableRefreshTime
            {
                get;
                private set;
            }

            public bool valid
            {
                // A region counts as valid only once at least one of its pinged games answered.
                get { return ping > 0; }
            }

            public Region(string name)
            {
                this.name = name;
                games = new List<Game>();
                ping = -1;
                nextAvailableRefreshTime = DateTime.MinValue;
            }

            /// <summary>
            /// Returns at once during a global refresh, during this region's own refresh, or within
            /// 20 seconds of the last finished one. Callers then just use the current games. The
            /// work completes in OnRefresh and then FinishRefresh.
            /// </summary>
            public void Refresh()
            {
                if (Matchmaker.refreshing)
                    return;

                if (refreshing)
                    return;

                if (DateTime.UtcNow < nextAvailableRefreshTime)
                    return;

                refreshing = true;

                BackendClientAPI.GetAvailableGamesList(OnRefresh, name);
            }

            /// <summary>
            /// Refreshes each game's friends first, because Compare ranks games by friend count,
            /// then decides the low-population priority and sorts.
            /// </summary>
            public void UpdateFriends()
            {
                int populatedReservedSlots;
                int reservedSlots;

                for (int i = 0; i < games.Count; i++)
                {
                    games[i].UpdateFriends();
                }

                // Games under the minimum preferred size add their players to
                // populatedReservedSlots; the others add their free slots after padding, never
                // below zero.
                reservedSlots = 0;
                populatedReservedSlots = 0;

                for (int i = 0; i < games.Count; i++)
                {
                    var playerIdCount = games[i].playerIds.Count;

                    if (playerIdCount < _minPreferredPlayersPerServer)
                    {
                        populatedReservedSlots += playerIdCount;

                        continue;
                    }

                    // With the defaults (max 64, min 10, padding 5), games holding 4 and 6 players
                    // give populated 10, and a game with 55 gives 64 - 60 = 4 reserved. Since 10 >
                    // 4, low-population servers are prioritized. Adding a game with 20 players
                    // brings reserved to 43 and turns the priority off.
                    reservedSlots += Mathf.Max(_maxPlayersPerServer - (playerIdCount + _availablePlayersPaddingPerServer), 0);
                }

                _prioritizeLowPopulationServers = (populatedReservedSlots > reservedSlots);

                // List.Sort is not stable, so games that compare equal may change places between
                // sorts.
                games.Sort(this);
            }

            /// <summary>
            /// Estimates the region's ping while regions are being built, pinging at most
            /// _bestPingedGames games instead of all of them.
            /// </summary>
            public IEnumerator CalculateBestPing()
            {
                var pingedGames = new List<Game>();

                refreshing = true;

                ping = -1;

                if (games.Count <= _bestPingedGames)
                {
                    for (int i = 0; i < games.Count; i++)
                        pingedGames.Add(games[i]);
                }
                else
                {
                    // Each pass picks the unpicked game with the fewest players, and the strict
                    // comparison gives ties to the earlier index. Counts [8, 2, 5, 2, 9] pick
                    // indexes 1, 3 and then 2.
                    while (pingedGames.Count < _bestPingedGames)
                    {
                        int playerIdsCount = int.MaxValue;
                        int lowestPlayerIdIndex = -1;

                        for (int i = 0; i < games.Count; i++)
                        {
                            if (pingedGames.Contains(games[i]))
                                continue;

                            if (games[i].playerIds.Count >= playerIdsCount)
                                continue;

                            lowestPlayerIdIndex = i;
                            playerIdsCount = games[i].playerIds.Count;
                        }

                        // Ends the selection if no unpicked game was found.
                        if (lowestPlayerIdIndex < 0)
                        {
                            break;
                        }

                        pingedGames.Add(games[lowestPlayerIdIndex]);
                    }
                }

                // Yielding the enumerator waits until CalculateGamePings finishes and has set ping
                // to the best of the picked games.
                yield return CalculateGamePings(pingedGames);

                // Clearing the flag is what lets CalculateRegionPings stop waiting on this region.
                refreshing = false;
            }

            /// <summary>
            /// Orders games for joining, with earlier games tried first. The order is answering
            /// games first, then more friends, then, when prioritized, low-population servers.
            /// After these come games in the preferred band, then nearly full games, and finally
            /// the lower ping.
            /// </summary>
            public int Compare(Game game0, Game game1)
            {
                int playerIdCount0;
                int playerIdCount1;

                // Games with no successful ping sort after every game that answered.
                if (game0.valid)
                {
                    if (!game1.valid)
                        return -1;
                }
                else if (game1.valid)
                {
                    return 1;
                }

                if (game0.friends.Count > game1.friends.Count)
                    return -1;
                else if (game0.friends.Count < game1.friends.Count)
                    return 1;

                playerIdCount0 = game0.playerIds.Count;
                playerIdCount1 = game1.playerIds.Count;

                // The low band is 1 to min-1 players, and the fuller game goes first within it.
                // Empty servers are outside the band.
                if (_prioritizeLowPopulationServers)
                {
                    var game0PriorityLow = (playerIdCount0 < _minPreferredPlayersPerServer && playerIdCount0 > 0);
                    var game1PriorityLow = (playerIdCount1 < _minPreferredPlayersPerServer && playerIdCount1 > 0);

                    if (game0PriorityLow)
                    {
                        if (!game1PriorityLow)
                            return -1;

                        if (playerIdCount0 > playerIdCount1)
                            return -1;
                        else if (playerIdCount0 < playerIdCount1)
                            return 1;
                    }
                    else if (game1PriorityLow)
                    {
                        return 1;
                    }
                }

                {
                    // The preferred band runs from min up to maxPreferred-1, and the fuller game
                    // goes first: with defaults, 45 players sorts before 30.
                    var game0MinPlayers = (playerIdCount0 < _maxPreferredPlayersPerServer && playerIdCount0 >= _minPreferredPlayersPerServer);
                    var game1MinPlayers = (playerIdCount1 < _maxPreferredPlayersPerServer && playerIdCount1 >= _minPreferredPlayersPerServer);

                    if (game0MinPlayers)
                    {
                        if (!game1MinPlayers)
                            return -1;

                        if (playerIdCount0 > playerIdCount1)
                            return -1;
                        else if (playerIdCount0 < playerIdCount1)
                            return 1;
                    }
                    else if (game1MinPlayers)
                    {
                        return 1;
                    }
                }

                {
                    // The band above maxPreferred and below max puts the emptier game first: 55
                    // sorts before 60. A game with exactly maxPreferred players (52 by default)
                    // fits no band.
                    var game0MaxPlayers = (playerIdCount0 > _maxPreferredPlayersPerServer && playerIdCount0 < _maxPlayersPerServer);
                    var game1MaxPlayers = (playerIdCount1 > _maxPreferredPlayersPerServer && playerIdCount1 < _maxPlayersPerServer);

                    if (game0MaxPlayers)
                    {
                        if (!game1MaxPlayers)
                            return -1;

                        if (playerIdCount0 < playerIdCount1)
                            return -1;
                        else if (playerIdCount0 > playerIdCount1)
                            return 1;
                    }
                    else if (game1MaxPlayers)
                    {
                        return 1;
                    }
                }

                // Two unanswered games both hold -1 and compare equal here.
                return game0.ping.CompareTo(game1.ping);
            }

            #region Private API

            /// <summary>
            /// Rebuilds this region's games from the full games list, dropping servers tagged for
            /// another region or carrying no region tag. A null games list leaves the region empty.
            /// </summary>
            void OnRefresh(CurrentGamesResult result)
            {
                // The list object is kept but its Game entries are replaced, so older Game
                // references no longer belong to the region.
                games.Clear();

                for (int i = 0; result.Games != null && i < result.Games.Count; i++)
                {
                    string region;

                    if (!result.Games[i].Tags.TryGetValue("CustomRegion", out region))
                        continue;

                    if (region != name)
                        continue;

                    string serverName;
                    string map;

                    // Missing ServerHostName or Map tags leave the name or map null.
                    result.Games[i].Tags.TryGetValue("ServerHostName", out serverName);
                    result.Games[i].Tags.TryGetValue("Map", out map);

                    games.Add(new Game
                    {
                        name = serverName,
                        map = map,
                        ipV4Address = result.Games[i].ServerIPV4Address,
                        ipV6Address = result.Games[i].ServerIPV6Address,
                        dnsAddress = result.Games[i].ServerPublicDNSName,
                        lobbyId = result.Games[i].LobbyID,
                        port = (int)result.Games[i].ServerPort,
                        playerIds = result.Games[i].PlayerUserIds
                    });
                }

                // Region is not a MonoBehaviour, so its pinging runs on the shared listener.
                _sceneListener.StartCoroutine(FinishRefresh());
            }

            IEnumerator FinishRefresh()
            {
                // Unlike CalculateBestPing, this pings every game in the region before the indexes
                // are rebuilt.
                yield return _sceneListener.StartCoroutine(CalculateGamePings(games));

                // UpdateGames and UpdateFriendGameIds are Matchmaker's static methods and cover
                // all regions, while UpdateFriends here is this region's own method, which also
                // sorts its games.
                UpdateGames();
                UpdateFriends();
                UpdateFriendGameIds();

                refreshing = false;

                // The 20-second cooldown that Refresh checks is counted from when the refresh
                // finishes, not from when it starts.
                nextAvailableRefreshTime = DateTime.UtcNow.AddSeconds(20.0);

                if (onRefreshed != null)
                    onRefreshed();
            }

            /// <summary>
            /// Starts every game's ping coroutine at once, then checks each frame until none is
            /// still calculating, and keeps the smallest positive result. Pings [-1, 80, 45] give
            /// 45, while all -1 leave the region invalid.
            /// </summary>
            IEnumerator CalculateGamePings(List<Game> pingedGames)
            {
                ping = -1;

                for (int i = 0; i < pingedGames.Count; i++)
                {
                    // A game that is already being pinged exits CalculatePings at once but keeps
                    // calculatingPing set, so the wait below still covers it.
                    _sceneListener.StartCoroutine(pingedGames[i].CalculatePings());
                }

                bool calculating;

                do
                {
                    yield return 0;

                    calculating = false;

                    for (int i = 0; i < pingedGames.Count; i++)
                    {
                        if (!pingedGames[i].calculatingPing)
                            continue;

                        calculating = true;

                        break;
                    }
                }
                while (calculating);

                // ping was reset to -1 at the start, so a region whose games all fail stays at -1.
                for (int i = 0; i < pingedGames.Count; i++)
                {
                    if (pingedGames[i].ping <= 0)
                        continue;

                    if (ping <= 0 || pingedGames[i].ping < ping)
                        ping = pingedGames[i].ping;
                }
            }
            #endregion
        }

        /// <summary>
        /// One server lobby. ping is the best of several attempts in milliseconds, or -1 if
        /// unreachable or not pinged yet.
        /// </summary>
        public class Game
        {
            /// <summary>
            /// Each address is tried three times, and each try waits at most 0.6 seconds of
            /// Time.time.
            /// </summary>
            const int _pingAttempts = 3;
            const float _pingTimeout = 0.6f;

            public string name;
            public string map;
            public string ipV4Address;
            public string ipV6Address;
            public string dnsAddress;
            public int port;
            public string lobbyId;
            public List<string> playerIds;

            /// <summary>
            /// Reset on each GetTicket call and decremented for each unavailable reply in
            /// AttemptGetTicket.
            /// </summary>
            int _remainingJoinAttempts;
            /// <summary>
            /// Set once pinging starts, so GetTicket can tell a game that was never pinged from one
            /// that proved unreachable.
            /// </summary>
            bool _pinged;

            public List<SocialUserFriend> friends
            {
                get;
                private set;
            }

            public int ping
            {
                get;
                private set;
            }

            public bool calculatingPing
            {
                get;
                private set;
            }

            public bool valid
            {
                get { return ping > 0; }
            }

            public int maxPlayers
            {
                // Reads the shared setting, so the value changes when the login settings load.
                get { return Matchmaker._maxPlayersPerServer; }
            }

            public Game()
            {
                friends = new List<SocialUserFriend>();
                ping = -1;
            }

            /// <summary>
            /// Rebuilds the friend list from the game's player ids; ids whose friend lookup gives
            /// null are skipped.
            /// </summary>
            public void UpdateFriends()
            {
                friends.Clear();

                for (int i = 0; i < playerIds.Count; i++)
                {
                    var friend = SocialUser.localUser.friends[playerIds[i]];

                    if (friend == null)
                        continue;

                    friends.Add(friend);
                }
            }

            /// <summary>
            /// Games that no ping reached report failure at once, so the caller can move on to the next
            /// game; a game not pinged yet, or being pinged, is tried.
            /// </summary>
            public void GetTicket(Action<Ticket> successCallback, Action<string> failureCallback)
            {
                if (_pinged && !calculatingPing && !valid)
                {
                    if (failureCallback != null)
                        failureCallback("Server Unreachable");

                    return;
                }

                // Each ticket request starts with the full join retry budget.
                _remainingJoinAttempts = _maxJoinAttempts;

                AttemptGetTicket(successCallback, failureCallback);
            }

            /// <summary>
            /// Tries the IPv4 address, then the DNS name, then the IPv6 address, with three
            /// attempts each, and stops after the first address that gets any answer. IPv4 times
            /// [-1, 40, 35] give ping 35 and skip the other two addresses. In the worst case there
            /// are nine attempts of up to 0.6 seconds each.
            /// </summary>
            public IEnumerator CalculatePings()
            {
                // A second call while pinging returns at once, and callers wait on calculatingPing
                // instead.
                if (calculatingPing)
                    yield break;

                calculatingPing = true;
                _pinged = true;

                ping = -1;

                for (int i = 0; i < _pingAttempts; i++)
                {
                    var ipV4PingRoutine = new Ping(ipV4Address);
                    var ipv4Timeout = (Time.time + _pingTimeout);

                    while (!ipV4PingRoutine.isDone && Time.time < ipv4Timeout)
                    {
                        yield return 0;
                    }

                    // Ping.time stays -1 while unfinished, so a try that timed out adds nothing.
                    if (ipV4PingRoutine.time > 0)
                    {
                        if (ipV4PingRoutine.time < ping || ping <= 0)
                            ping = ipV4PingRoutine.time;
                    }

                    // The ping object is released whether it finished or timed out.
                    ipV4PingRoutine.DestroyPing();
                }

                if (ping > 0)
                {
                    calculatingPing = false;

                    yield break;
                }

                for (int i = 0; i < _pingAttempts; i++)
                {
                    var ipV4PingRoutine = new Ping(dnsAddress);
                    var ipv4Timeout = (Time.time + _pingTimeout);

                    while (!ipV4PingRoutine.isDone && Time.time < ipv4Timeout)
                    {
                        yield return 0;
                    }

                    if (ipV4PingRoutine.time > 0)
                    {
                        if (ipV4PingRoutine.time < ping || ping <= 0)
                            ping = ipV4PingRoutine.time;
                    }

                    ipV4PingRoutine.DestroyPing();
                }

                if (ping > 0)
                {
                    calculatingPing = false;

                    yield break;
                }

                for (int i = 0; i < _pingAttempts; i++)
                {
                    var ipV4PingRoutine = new Ping(ipV6Address);
                    var ipv4Timeout = (Time.time + _pingTimeout);

                    while (!ipV4PingRoutine.isDone && Time.time < ipv4Timeout)
                    {
                        yield return 0;
                    }

                    if (ipV4PingRoutine.time > 0)
                    {
                        if (ipV4PingRoutine.time < ping || ping <= 0)
                            ping = ipV4PingRoutine.time;
                    }

                    ipV4PingRoutine.DestroyPing();
                }

                // After the IPv6 pass ping may still be -1, which leaves the game invalid and
                // makes GetTicket fail at once.
                calculatingPing = false;
            }

            #region Private API

            /// <summary>
            /// Waits for the poll time the backend suggested before asking for the same lobby
            /// again.
            /// </summary>
            IEnumerator DelayedJoinMatch(Action<Ticket> successCallback, Action<string> failureCallback, float delay)
            {
                yield return new WaitForSeconds(delay);

                AttemptGetTicket(successCallback, failureCallback);
            }

            /// <summary>
            /// Each unavailable reply uses up one attempt. A retry happens only when there was no
            /// error, the reply gives a positive poll time, and attempts remain. With 3 attempts
            /// and 500 ms waits, the third unavailable reply reports failure with the backend's
            /// message if there was one, or otherwise "Server May Be Full".
            /// </summary>
            void AttemptGetTicket(Action<Ticket> successCallback, Action<string> failureCallback)
            {
                BackendClientAPI.JoinMatch(lobbyId, delegate (ClientMatchmakeResult result)
                {
                    if (!result.serverAvailable)
                    {
                        _remainingJoinAttempts--;

                        if (!result.error && result.pollWaitTimeMS > 0 && _remainingJoinAttempts > 0)
                        {
                            _sceneListener.StartCoroutine(DelayedJoinMatch(successCallback, failureCallback, result.pollWaitTimeMS / 1000f));

                            return;
                        }

                        if (failureCallback != null)
                            failureCallback(result.error ? result.errorMessage : "Server May Be Full");

                        return;
                    }

                    // The ticket joins this game's addresses and map with the server ticket from
                    // the reply.
                    if (successCallback != null)
                        successCallback(new Ticket
                        {
                            ipV4 = ipV4Address,
                            ipV6 = ipV6Address,
                            dns = dnsAddress,
                            port = port,
                            ticket = result.serverTicket,
                            map = map
                        });
                }, false);
            }
            #endregion
        }

        public const int defaultMaxPlayersPerServer = 64;
        public const int defaultMinPreferredPlayersPerServer = 10;
        public const int defaultMaxPreferredPlayersPerServer = 52;
        public const int defaultAvailablePlayersPaddingPerServer = 5;
        /// <summary>
        /// Largest number of games one ticket request tries in a region before it gives up.
        /// </summary>
        public const int defaultMaxAttemptedMatches = 3;
        public const int defaultMaxJoinAttempts = 3;
        /// <summary>
        /// These working values start at the defaults and are replaced by any keys present in the
        /// MatchmakingSettings title data at login.
        /// </summary>
        static int _maxPlayersPerServer = defaultMaxPlayersPerServer;
        static int _minPreferredPlayersPerServer = defaultMinPreferredPlayersPerServer;
        static int _maxPreferredPlayersPerServer = defaultMaxPreferredPlayersPerServer;
        static int _availablePlayersPaddingPerServer = defaultAvailablePlayersPaddingPerServer;
        static int _maxAttemptedMatches = defaultMaxAttemptedMatches;
        static int _maxJoinAttempts = defaultMaxJoinAttempts;

        /// <summary>
        /// Filled in OnFinishGettingAvailableGamesRegions and sorted with answering regions first
        /// by ascending ping.
        /// </summary>
        public static List<string> regionNames = new List<string>();
        public static Dictionary<string, Region> regions = new Dictionary<string, Region>();
        /// <summary>
        /// Every game across all regions, keyed by lobby id and rebuilt by UpdateGames.
        /// </summary>
        public static Dictionary<string, Game> games = new Dictionary<string, Game>();
        /// <summary>
        /// Created in the static constructor on an object kept across scene loads, so coroutines
        /// survive scene changes.
        /// </summary>
        static MatchmakerSceneListener _sceneListener;
        public static event Action onRefreshed;

        public static bool customMatchmakingEnabled
        {
            get;
            private set;
        }

        /// <summary>
        /// True from RefreshAllRegions until OnFinishGettingAvailableGamesRegions. While it is set,
        /// ticket requests wait and Region.Refresh does nothing.
        /// </summary>
        public static bool refreshing
        {
            get;
            private set;
        }

        /// <summary>
        /// Region with the lowest positive ping after the last full refresh; null when no region
        /// answered.
        /// </summary>
        public static string defaultRegionName
        {
            get;
            private set;
        }

        public static void GetBestTicket(Action<Ticket> successCallback, Action<string> failureCallback, string regionName = null)
        {
            if (!customMatchmakingEnabled)
            {
                // Backend matchmaking path: the compatibility version picks the server pool, and
                // an error takes priority over an unavailable server in the reply.
                BackendClientAPI.Matchmake(BuildSettings.settings.serverCompatabilityVersion, delegate (ClientMatchmakeResult result)
                {
                    if (result.error)
                    {
                        if (failureCallback != null)
                            failureCallback(result.errorMessage);

                        return;
                    }

                    if (!result.serverAvailable)
                    {
                        if (failureCallback != null)
                            failureCallback("Server Unavailable");

                        return;
                    }

                    if (successCallback != null)
                        successCallback(new Ticket
                        {
                            ipV4 = result.serverIPV4Address,
                            ipV6 = result.serverIPV6Address,
                            dns = result.serverDNSAddress,
                            port = result.serverPort,
                            ticket = result.serverTicket,
                            map = null
                        });
                });

                return;
            }

            // An empty name falls back to the default region. A name that is still missing or
            // unknown starts a full refresh unless one is already running.
            if (string.IsNullOrEmpty(regionName))
                regionName = defaultRegionName;

            Region region;

            if (string.IsNullOrEmpty(regionName) || !regions.TryGetValue(regionName, out region))
            {
                if (!refreshing)
                    RefreshAllRegions();
            }

            // The rest happens in a coroutine, which waits for the refresh before choosing a
            // region.
            _sceneListener.StartCoroutine(DelayedGetBestTicket(successCallback, failureCallback, regionName));
        }

        public static void RefreshAllRegions()
        {
            if (refreshing || !customMatchmakingEnabled)
                return;

            refreshing = true;

            // A null region argument asks for games in all regions; the result goes through
            // GetRegions before regions is replaced.
            BackendClientAPI.GetAvailableGamesList(OnGetAvailableGamesList, null);
        }

        #region Private API

        /// <summary>
        /// Runs on first use of Matchmaker. It subscribes to login and to friend list refreshes,
        /// creates the listener, and applies settings at once if the user is already logged in.
        /// </summary>
        static Matchmaker()
        {
            Social.SocialUser.localUser.onLogInSuccess += OnLogin;
            Social.SocialUser.localUser.friends.onRefreshed += UpdateFriends;

            var go = new GameObject("_matchmakerSceneListener");

            UnityEngine.Object.DontDestroyOnLoad(go);

            _sceneListener = go.AddComponent<MatchmakerSceneListener>();

            if (SocialUser.localUser.loggedIn)
                OnLogin();
        }

        /// <summary>
        /// Calling this empty static method after the first scene loads forces the static
        /// constructor to run, so setup does not wait for the first call from game code.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Initialize()
        {
        }

        /// <summary>
        /// Reads the MatchmakingSettings title data as a map of ints. A missing
        /// CustomMatchmakingEnabled key turns custom matchmaking off, and other keys replace a
        /// limit only when present. If the data is absent or cannot be parsed, the earlier settings
        /// stay.
        /// </summary>
        static void OnLogin()
        {
            string jsonString;

            if (SocialUser.localUser.titleData.TryGetValue("MatchmakingSettings", out jsonString))
            {
                var apiData = BackendClientAPI.DeserializeObject<Dictionary<string, int>>(jsonString);

                if (apiData != null)
                {
                    int enabled;

                    apiData.TryGetValue("CustomMatchmakingEnabled", out enabled);

                    customMatchmakingEnabled = (enabled != 0);

                    int value;

                    if (apiData.TryGetValue("MaxPlayersPerServer", out value))
                        _maxPlayersPerServer = value;

                    if (apiData.TryGetValue("MinPreferredPlayersPerServer", out value))
                        _minPreferredPlayersPerServer = value;

                    if (apiData.TryGetValue("MaxPreferredPlayersPerServer", out value))
                        _maxPreferredPlayersPerServer = value;

                    if (apiData.TryGetValue("AvailablePlayersPaddingPerServer", out value))
                        _availablePlayersPaddingPerServer = value;

                    if (apiData.TryGetValue("MaxAttemptedMatches", out value))
                        _maxAttemptedMatches = value;

                    if (apiData.TryGetValue("MaxJoinAttempts", out value))
                        _maxJoinAttempts = value;
                }
            }

            // With custom matchmaking off there are no regions to build, so listeners are told at
            // once.
            if (!customMatchmakingEnabled)
            {
                if (onRefreshed != null)
                    onRefreshed();

                return;
            }

            // Ends every coroutine on the listener, including pending pings and ticket waits, and
            // clears the flag so RefreshAllRegions can start again after a login.
            _sceneListener.StopAllCoroutines();

            refreshing = false;

            RefreshAllRegions();
        }

        static void OnFriendsUpdated()
        {
            if (refreshing)
                return;

            UpdateFriends();
        }

        /// <summary>
        /// Regions in the middle of a refresh are skipped, because FinishRefresh updates their
        /// friends itself once their games are rebuilt.
        /// </summary>
        static void UpdateFriends()
        {
            foreach (var region in regions)
            {
                if (region.Value.refreshing)
                    continue;

                region.Value.UpdateFriends();
            }
        }

        static void OnGetAvailableGamesList(CurrentGamesResult result)
        {
            GetRegions(result, OnFinishGettingAvailableGamesRegions);
        }

        static void OnFinishGettingAvailableGamesRegions(Dictionary<string, Region> result)
        {
            // The old regions stay in place until every new region has been pinged, so readers
            // never see a half-built set.
            regions = result;

            regionNames.Clear();
            defaultRegionName = null;

            // Only positive pings count, and ties keep the region met first. Pings eu 40, us 90
            // and asia -1 make eu the default, and the sorted names come out eu, us, asia.
            int lowestPing = int.MaxValue;

            foreach (var region in regions)
            {
                regionNames.Add(region.Key);

                if (region.Value.ping > 0 && region.Value.ping < lowestPing)
                {
                    lowestPing = region.Value.ping;
                    defaultRegionName = region.Key;
                }
            }

            regionNames.Sort(CompareRegions);

            UpdateGames();
            UpdateFriends();
            UpdateFriendGameIds();

            refreshing = false;

            if (onRefreshed != null)
                onRefreshed();
        }

        /// <summary>
        /// Groups games into new Region objects by their CustomRegion tag and skips games without
        /// one. A null game list hands back an empty set at once, so the refresh ends with no
        /// regions.
        /// </summary>
        static void GetRegions(CurrentGamesResult result, Action<Dictionary<string, Region>> callback)
        {
            var regions = new Dictionary<string, Region>();

            if (result.Games == null)
            {
                if (callback != null)
                    callback(regions);

                return;
            }

            for (int i = 0; i < result.Games.Count; i++)
            {
                string region;

                if (!result.Games[i].Tags.TryGetValue("CustomRegion", out region))
                    continue;

                string serverName;
                string map;

                result.Games[i].Tags.TryGetValue("ServerHostName", out serverName);
                result.Games[i].Tags.TryGetValue("Map", out map);

                Region regionObject;

                if (!regions.TryGetValue(region, out regionObject))
                {
                    // The names added here are replaced when OnFinishGettingAvailableGamesRegions
                    // clears and rebuilds regionNames.
                    regionNames.Add(region);

                    regionObject = new Region(region);

                    regions.Add(region, regionObject);
                }

                regionObject.games.Add(new Game
                {
                    name = serverName,
                    map = map,
                    ipV4Address = result.Games[i].ServerIPV4Address,
                    ipV6Address = result.Games[i].ServerIPV6Address,
                    dnsAddress = result.Games[i].ServerPublicDNSName,
                    lobbyId = result.Games[i].LobbyID,
                    port = (int)result.Games[i].ServerPort,
                    playerIds = result.Games[i].PlayerUserIds
                });
            }

            // The callback runs only after every region has finished CalculateBestPing.
            _sceneListener.StartCoroutine(CalculateRegionPings(regions, callback));
        }

        static IEnumerator DelayedGetBestTicket(Action<Ticket> successCallback, Action<string> failureCallback, string regionName)
        {
            // Waits for any full refresh to finish so that regions and defaultRegionName are
            // current.
            while (refreshing)
            {
                yield return 0;
            }

            // A requested region that no longer exists after the refresh falls back to the
            // default.
            if (string.IsNullOrEmpty(regionName) || !regions.ContainsKey(regionName))
            {
                regionName = defaultRegionName;
            }

            Region region;

            if (string.IsNullOrEmpty(regionName) || !regions.TryGetValue(regionName, out region))
            {
                if (failureCallback != null)
                    failureCallback("No Valid Regions");

                yield break;
            }

            // During the cooldown Refresh does nothing, refreshing stays false, and the wait below
            // ends at once.
            region.Refresh();

            while (region.refreshing)
            {
                yield return 0;
            }

            if (region.games.Count == 0)
            {
                if (failureCallback != null)
                    failureCallback("No Games In Region");

                yield break;
            }

            // Starts with the best-sorted game.
            AttemptGetRegionTicket(region, successCallback, failureCallback);
        }

        static IEnumerator CalculateRegionPings(Dictionary<string, Region> regions, Action<Dictionary<string, Region>> callback)
        {
            foreach (var region in regions)
            {
                _sceneListener.StartCoroutine(region.Value.CalculateBestPing());
            }

            // This local flag hides the static refreshing property inside this method.
            bool refreshing;

            do
            {
                yield return 0;

                refreshing = false;

                foreach (var region in regions)
                {
                    if (!region.Value.refreshing)
                        continue;

                    refreshing = true;

                    break;
                }
            }
            while (refreshing);

            if (callback != null)
                callback(regions);
        }

        /// <summary>
        /// Tries the region's games in sorted order and moves to the next index after each failure,
        /// reporting the last game's error. With 5 games and a limit of 3, games 0 to 2 are tried
        /// and the third failure reports "Exceeded max attempted matches". With 2 games, the second
        /// failure reports "All games in region failed".
        /// </summary>
        static void AttemptGetRegionTicket(Region region, Action<Ticket> successCallback, Action<string> failureCallback, int gameIndex = 0)
        {
            region.games[gameIndex].GetTicket(successCallback, delegate (string error)
            {
                if (++gameIndex >= region.games.Count)
                {
                    if (failureCallback != null)
                        failureCallback("All games in region failed: " + error);

                    return;
                }

                if (gameIndex >= _maxAttemptedMatches)
                {
                    if (failureCallback != null)
                        failureCallback("Exceeded max attempted matches: " + error);

                    return;
                }

                AttemptGetRegionTicket(region, successCallback, failureCallback, gameIndex);
            });
        }

        static void UpdateGames()
        {
            // Dictionary.Add throws if two games in any regions share a lobby id.
            games.Clear();

            foreach (var region in regions)
            {
                for (int j = 0; j < region.Value.games.Count; j++)
                {
                    games.Add(region.Value.games[j].lobbyId, region.Value.games[j]);

                }
            }
        }

        /// <summary>
        /// Maps every player id found in any game, not only friends', to the first lobby id met,
        /// and hands the map to the friend list so it can update online statuses.
        /// </summary>
        static void UpdateFriendGameIds()
        {
            var friendGames = new Dictionary<string, string>();

            foreach (var region in regions)
            {
                for (int j = 0; j < region.Value.games.Count; j++)
                {
                    for (int k = 0; k < region.Value.games[j].playerIds.Count; k++)
                    {
                        if (friendGames.ContainsKey(region.Value.games[j].playerIds[k]))
                            continue;

                        friendGames.Add(region.Value.games[j].playerIds[k], region.Value.games[j].lobbyId);
                    }
                }
            }

            SocialUser.localUser.friends.RefreshOnlineStatuses(friendGames);
        }

        /// <summary>
        /// Names missing from regions sort last, regions that never answered come after those that
        /// did, and answering regions sort by ascending ping.
        /// </summary>
        static int CompareRegions(string region0Name, string region1Name)
        {
            Region region0;
            Region region1;

            if (!regions.TryGetValue(region0Name, out region0))
                return 1;

            if (!regions.TryGetValue(region1Name, out region1))
                return -1;

            if (!region0.valid)
            {
                if (!region1.valid)
                    return 0;

                return 1;
            }

            if (!region1.valid)
                return -1;

            if (region0.ping < region1.ping)
                return -1;
            else if (region0.ping > region1.ping)
                return 1;

            return 0;
        }
        #endregion
    }
}

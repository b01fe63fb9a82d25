/*
 * Tracks every player in a networked tank match and keeps their state in step between the server
 * and clients. The server creates a TankPlayer for each transport connection, and for backend
 * users it first fetches the friends list. It then puts the player on a team, spawns and tracks
 * its PlayerTank, gives stars, chests and engrams through BackendServerAPI, and chooses what a
 * player without a tank spectates. Public actions check id.localAuthority: on that side they
 * change state and queue a broadcast message, and elsewhere they queue a request whose handler
 * calls the same public method again. OnNetworkWorldCreated rebuilds the static lookups keyed by
 * connection id and player index, and OnNetworkWorldDestroyed drops them. Those lookups back
 * TankPlayerReference, a small value handle that is serialized and passed around in place of the
 * object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BackendPlatform;
using BackendPlatform.Server;
using BackendPlatform.ServerModels;
using Game.Drops;
using Game.Emojis;
using Game.Messages;
using Game.TankComponents;
using Game.TankComponents.Progression;
using Game.TankComponents.Settings;
using Game.TankPlayerComponents.Messages;
using static Tweening;
using TweenEasing;
using UnityEngine;
using Utilities;
using Utilities.CameraFollow;
using Utilities.Networking;
using Utilities.Singletons;
using Tank = Game.TankComponents.Settings.Tank;

namespace Game
{
    /// <summary>
    /// Besides being a team member, each player acts as a camera follow target through its
    /// interpolated spectate position, as a per-connection visibility provider, and as a spectate
    /// target for teammates through its tank's transform.
    /// </summary>
    public class TankPlayer : TankPlayerTeam.TankPlayerInternal, ICameraFollowTarget, INetworkWorldConnectionVisibilityProvider, ISpectateTarget
    {
        public const int maxPlayers = 100;
        /// <summary>
        /// Seconds a killer stays recorded after a death; DelayedClearKiller waits this long before
        /// clearing _killer and possibly moving the camera.
        /// </summary>
        public const float maxKillerSpectateDuration = 8f;
        /// <summary>
        /// Seconds ClearSpectateTarget waits before Update may pick a new target: a target cleared
        /// at Time.time 50 allows a new pick at 54 or later.
        /// </summary>
        public const float spectateTargetSelectDuration = 4f;
        public const int maxUpgradeLevel = 10;
        public const string defaultPlayerName = "Player";
        /// <summary>
        /// Resources path loaded once per network world in OnNetworkWorldCreated;
        /// CreateTankAtPosition creates its tanks from this prefab.
        /// </summary>
        private const string tankPrefabPath = "NetworkWorldObjects/PlayerTank";
        private const float defaultCameraFollowRadius = 1.05f;
        /// <summary>
        /// Distance below which SetViewTarget tweens instead of snapping; the distance divided by
        /// this value gives the normalized distance, which also sets the tween length.
        /// </summary>
        private const float maxSpectateSpawnRadius = 20f;
        /// <summary>
        /// Seconds between regular chest drops for one player; the first regular drop can't come
        /// sooner than this after the player is constructed.
        /// </summary>
        private const float chestDropInterval = 180f;
        
        /// <summary>
        /// Static events raised by OnPlayerAdded and OnPlayerRemoved on server and clients, after
        /// the index lookup has been updated.
        /// </summary>
        public static Action<TankPlayer> onPlayerAdded;
        public static Action<TankPlayer> onPlayerRemoved;

        private static PlayerTank _tankPrefab;
        /// <summary>
        /// Connections that disconnected before their async friends lookup finished; the lookup
        /// callback consumes the entry and skips creating the player.
        /// </summary>
        private static HashSet<NetworkTransportConnection> _removedPendingConnections;

        private static INetworkWorldConnectionVisibilityProvider _teamListVisibilityProvider;
        /// <summary>
        /// Created on first use and shared by all players, then reset to null when the network
        /// world is destroyed, so a new world gets a fresh instance.
        /// </summary>
        public static INetworkWorldConnectionVisibilityProvider teamListVisibilityProvider
        {
            get
            {
                if (_teamListVisibilityProvider == null)
                {
                    _teamListVisibilityProvider = new TankPlayerTeamListVisibilityProvider();
                }
                return _teamListVisibilityProvider;
            }
        }

        /// <summary>
        /// Maps id.index to player; OnPlayerAdded fills it on every peer, and every
        /// TankPlayerReference lookup reads it.
        /// </summary>
        private static Dictionary<int, TankPlayer> _idSortedPlayers;
        
        /// <summary>
        /// Server-side map from transport connection id to player; the connectionless local player
        /// is never added.
        /// </summary>
        private static Dictionary<int, TankPlayer> _connectionSortedPlayers;

        /// <summary>
        /// Returns zero before the base item list exists, otherwise its count.
        /// </summary>
        public static int playerCount
        {
            get
            {
                if (_items == null)
                {
                    return 0;
                }

                return _items.Count;
            }
        }
        
        /// <summary>
        /// Instance events raised where the matching state changes or message arrives;
        /// onStarsChanged is raised only by SetStars and OnTankDestroyedByPlayer, never when a
        /// SetStars message is received.
        /// </summary>
        public Action onTeamChanged;
        public Action onTankSettingsChanged;
        public Action<DestroyedPlayerTankInfo> onDestroyedPlayerTank;
        public Action<DestroyedPlayerTankInfo> onTankDestroyedByPlayer;
        public Action onStarsChanged;
        public Action<ISpectateTarget> onSpectateTargetChanged;
        public Action<Chest> onChestCollected;
        public Action<Engram> onEngramCollected;
        public Action<SpawnTankFailedReason> onSpawnTankFailed;
        
        /// <summary>
        /// Holds nullReference while the player has no tank, which is the state
        /// canChangeTankSettings and canBeSpectated test.
        /// </summary>
        protected PlayerTank.PlayerTankReference _tank;
        protected Tank _tankSettings;
        protected TankPlayerTeam.TankPlayerTeamReference _team;
        protected ISpectateTarget _spectateTarget;
        /// <summary>
        /// The last other player that destroyed this player's tank; a self-destruction leaves it
        /// unchanged.
        /// </summary>
        protected TankPlayerReference _killer;
        /// <summary>
        /// Time.realtimeSinceStartup of the last death; it starts at float.MinValue so
        /// timeUntilNextRespawn is 0 before any death.
        /// </summary>
        protected float _lastDeathTime;
        /// <summary>
        /// Seconds of respawn delay, stored as a byte and written to the network state as one byte.
        /// </summary>
        protected byte _respawnDelay;
        /// <summary>
        /// Authority-side flag that TankPlayerTeamListVisibilityProvider reads to decide whether a
        /// connection sees the team list.
        /// </summary>
        protected bool _viewingTeamList;
        /// <summary>
        /// Time.time after which Update may pick a spectate target on its own when none is set.
        /// </summary>
        protected float _spectateTargetSelectTime;
        protected bool _spottedEnemy;
        /// <summary>
        /// Set once a backend fetch succeeds; while it is false, SpawnTankServer fetches again
        /// before spawning. RefreshUserData clears it.
        /// </summary>
        protected bool _playerDataUpToDate;
        /// <summary>
        /// Time.time at which the next regular chest may drop; the engram timer below works the
        /// same way.
        /// </summary>
        protected float _nextChestDropTime;
        protected float _nextEngramDropTime;
        /// <summary>
        /// Blocks a second tutorial chest request while one is pending; it is cleared on both
        /// success and error.
        /// </summary>
        protected bool _droppingTutorialChest;
        /// <summary>
        /// Set by SetUpgradeLevel and by the upgrade level request; only the request handler clamps
        /// it to 0..maxUpgradeLevel.
        /// </summary>
        protected int _upgradeLevel;
        /// <summary>
        /// Time.time at construction; the server's ghost sweep in UpdatePlayers measures from it.
        /// </summary>
        protected float _creationTime;

        /// <summary>
        /// Each handler pairs a message type with this player's id and a callback, and QueueMessage
        /// returns a message to fill in. Request handlers run on the authority, while Set and event
        /// handlers run on the receiving peers.
        /// </summary>
        protected NetworkWorldIdMessageHandlerDelayed<ChangeTankSettingsRequest> _changeTankSettingsRequestMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<SpectatePlayerRequest> _spectatePlayerRequestMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<EmptyRequest> _createTeamRequest;
        protected NetworkWorldIdMessageHandlerDelayed<TeamRequest> _joinTeamRequestMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<EmptyRequest> _leaveTeamRequestMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<EmptyRequest> _spectateSpawnPointRequest;
        protected NetworkWorldIdMessageHandlerDelayed<EmptyRequest> _spectateBestTargetRequest;
        protected NetworkWorldIdMessageHandlerDelayed<SpawnTankRequest> _spawnTankRequestMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<EmptyRequest> _selfDestructTankRequestMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<EmptyRequest> _startViewingTeamsListRequestMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<EmptyRequest> _stopViewingTeamsListRequestMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<EmptyRequest> _stopIdlingRequestMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<TeamRequest> _startViewingTeamRequestMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<TeamRequest> _stopViewingTeamRequestMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<UseEmojiRequest> _useEmojiEventRequestMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<SetTankSettings> _setTankSettingsMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<SetTeam> _setTeamMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<SetTank> _setTankMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<SetStars> _setStarsMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<SetRespawnDelay> _setRespawnDelayMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<SetSpectateTarget> _setSpectateTargetMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<ClearSpectateTarget> _clearSpectateTargetMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<DestroyedPlayerTank> _destroyedPlayerTankMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<DestroyedPlayerTank> _tankDestroyedByPlayerMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<ChangeSpottedEnemyRequest> _changeSpottedEnemyRequestHandler;
        protected NetworkWorldIdMessageHandlerDelayed<SetSpottedEnemy> _setSpottedEnemyMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<EmptyRequest> _refreshPlayerDataRequestHandler;
        protected NetworkWorldIdMessageHandlerDelayed<ChestDropped> _chestDroppedMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<EngramDropped> _engramDroppedMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<SpawnTankFailed> _spawnTankFailedMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<StarEarned> _starEarnedMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<ChangeTankUpgradeLevelRequest> _changeTankUpgradeLevelRequestMessageHandler;

        /// <summary>
        /// Smoothed camera position shared by cameraFollowPosition, position and the per-connection
        /// position provider.
        /// </summary>
        private SpectateTargetInterpolator _spectateTargetInterpolator;
        
        /// <summary>
        /// Must run before any player is created, because it installs the position provider, loads
        /// the prefab and allocates the lookups that CreatePlayerForConnection and OnPlayerAdded
        /// write to. On a host the local player is created right away, before the connection and
        /// tank server events are subscribed.
        /// </summary>
        public new static void OnNetworkWorldCreated()
        {
            NetworkWorldId.SetPositionProvider(new TankPlayerPositionProvider());
            NetworkWorldConnectionVisibleObject<TankPlayer>.InitializeStaticVariables();

            _tankPrefab = Resources.Load<PlayerTank>(tankPrefabPath);
            _connectionSortedPlayers = new Dictionary<int, TankPlayer>();
            _idSortedPlayers = new Dictionary<int, TankPlayer>();
            _removedPendingConnections = new HashSet<NetworkTransportConnection>();
            if (SingletonMonoBehaviour<NetworkTransportManager>.instance.state == NetworkTransportManagerState.Host)
            {
                CreateLocalPlayer();
            }

            // Server hooks; OnNetworkWorldDestroyed unsubscribes them so that re-subscribing for a
            // later world doesn't make each handler run twice.
            NetworkTransportManager.onConnectionCreatedServer += OnConnectionCreatedServer;
            NetworkTransportManager.onConnectionDestroyedServer += OnConnectionDestroyedServer;
            
            PlayerTank.onTankDestroyedServer += OnTankDestroyedServer;
            PlayerTank.onTankDamagedServer += OnTankDamagedServer;
            PlayerTank.onTankLevelUpServer += OnTankLevelUpServer;
            DestructibleStaticObject.onDestructibleObjectDamagedServer += OnDestructibleObjectDamagedServer;
        }

        /// <summary>
        /// Clears the static state set up in OnNetworkWorldCreated; the connection and index
        /// lookups can't be used again until a new world is created.
        /// </summary>
        public new static void OnNetworkWorldDestroyed()
        {
            NetworkWorldConnectionVisibleObject<TankPlayer>.DestroyStaticVariables();
            _tankPrefab = null;
            _teamListVisibilityProvider = null;
            _connectionSortedPlayers = null;
            _idSortedPlayers = null;
            _removedPendingConnections = null;

            NetworkTransportManager.onConnectionCreatedServer -= OnConnectionCreatedServer;
            NetworkTransportManager.onConnectionDestroyedServer -= OnConnectionDestroyedServer;
            
            PlayerTank.onTankDestroyedServer -= OnTankDestroyedServer;
            PlayerTank.onTankDamagedServer -= OnTankDamagedServer;
            PlayerTank.onTankLevelUpServer -= OnTankLevelUpServer;
            DestructibleStaticObject.onDestructibleObjectDamagedServer -= OnDestructibleObjectDamagedServer;
        }

        /// <summary>
        /// Per-frame entry for all players. Every peer runs each player's Update, then the server
        /// looks for a ghost: a player not yet removed that still has no tank settings more than 15
        /// seconds after creation. A ghost with an owner connection is disconnected, and an
        /// ownerless one is removed directly. The method returns after the first ghost, so each
        /// call handles at most one.
        /// </summary>
        public static void UpdatePlayers()
        {
            for (var i = 0; i < _items.Count; i++)
            {
                _items[i].Update();
            }

            if (!SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer)
            {
                return;
            }

            for (var i = 0; i < _items.Count; i++)
            {
                if (_items[i].tankSettings == null && Time.time - _items[i]._creationTime > 15f && !_items[i].id.removed)
                {
                    if (_items[i].id.owner != null)
                    {
                        SingletonMonoBehaviour<NetworkTransportManager>.instance.Disconnect(_items[i].id.owner, "Ghost Tank");
                    }
                    else
                    {
                        // Listeners are notified before DestroyItem, the same order
                        // OnConnectionDestroyedServer uses.
                        OnPlayerRemoved(_items[i]);
                        DestroyItem(_items[i]);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Thin forwards to TankPlayerReference's serializer, which writes and reads only the
        /// player index via NetworkWorldId.
        /// </summary>
        public static void SerializeTankPlayerReference(BitWriter writer, TankPlayerReference reference)
        {
            TankPlayerReference.SerializeTankPlayerReference(writer, reference);
        }
        
        public static TankPlayerReference DeserializeTankPlayerReference(BitReader reader)
        {
            return TankPlayerReference.DeserializeTankPlayerReference(reader);
        }

        /// <summary>
        /// Server-side lookup; returns null for an unknown connection id, including a connection
        /// whose player hasn't been created yet.
        /// </summary>
        public static TankPlayer GetTankPlayerForConnection(NetworkTransportConnection connection)
        {
            if (!_connectionSortedPlayers.TryGetValue(connection.id, out var player))
            {
                return null;
            }

            return player;
        }

        /// <summary>
        /// Returns null when no player is registered under the reference's index, which includes
        /// players already removed.
        /// </summary>
        public static TankPlayer GetTankPlayerForReference(TankPlayerReference reference)
        {
            if (!_idSortedPlayers.TryGetValue(reference.playerId, out var player))
            {
                return null;
            }

            return player;
        }

        /// <summary>
        /// Indexes the base item list directly, with no range check beyond the list's own.
        /// </summary>
        public static TankPlayer GetPlayer(int index)
        {
            return _items[index];
        }
        
        /// <summary>
        /// Server only: follows the same path as a remote connection but with a null connection, so
        /// the player gets defaultPlayerName, no userId and no friends data.
        /// </summary>
        public static void CreateLocalPlayer()
        {
            if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer)
            {
                OnConnectionCreatedServer(null);
            }
        }

        /// <summary>
        /// Dictionary.Add lets an index be registered only once until OnPlayerRemoved removes it.
        /// The server calls this at creation, and clients call it from DeserializeNetworkState.
        /// </summary>
        private static void OnPlayerAdded(TankPlayer player)
        {
            _idSortedPlayers.Add(player.id.index, player);

            onPlayerAdded?.Invoke(player);
        }
        
        private static void OnPlayerRemoved(TankPlayer player)
        {
            _idSortedPlayers.Remove(player.id.index);
            
            onPlayerRemoved?.Invoke(player);
        }

        /// <summary>
        /// For backend users the friends list is fetched first so the default team can use it. The
        /// player is created only in the callback, and not at all if the connection was dropped in
        /// the meantime and recorded in _removedPendingConnections. Guests and the local player,
        /// whose connection is null, are created at once.
        /// </summary>
        private static void OnConnectionCreatedServer(NetworkTransportConnection connection)
        {
            if (connection != null && !string.IsNullOrEmpty(connection.userId))
            {
                BackendServerAPI.GetFriends(connection.userId, result =>
                {
                    if (_removedPendingConnections.Contains(connection))
                    {
                        _removedPendingConnections.Remove(connection);
                    }
                    else
                    {
                        CreatePlayerForConnection(connection, result);
                    }
                });
            }
            else
            {
                CreatePlayerForConnection(connection, null);
            }
        }
        
        /// <summary>
        /// Creates the item and names it from the connection, or gives it the default name for the
        /// local player. It then joins the team chosen by GetBestDefaultTeam or creates a new one,
        /// and only after that registers the player, so onPlayerAdded listeners already see the
        /// team.
        /// </summary>
        private static void CreatePlayerForConnection(NetworkTransportConnection connection, GetPlayerFriendsListResult friendsResult)
        {
            var newPlayer = CreateItem(connection);
            if (connection != null)
            {
                newPlayer.name = connection.displayName;
                newPlayer.userId = connection.userId;
                _connectionSortedPlayers.Add(connection.id, newPlayer);
            }
            else
            {
                newPlayer.name = defaultPlayerName;
                newPlayer.userId = null;
            }
            
            var teamReference = GetBestDefaultTeam(newPlayer, friendsResult);
            if (!teamReference.isNullReference)
            {
                newPlayer.JoinTeam(teamReference);
            }
            else
            {
                newPlayer.CreateTeam();
            }

            OnPlayerAdded(newPlayer);
        }

        /// <summary>
        /// Order matters: listeners are notified while the player is still intact, then the item is
        /// destroyed and the connection entry is dropped.
        /// </summary>
        private static void OnConnectionDestroyedServer(NetworkTransportConnection connection, string error)
        {
            if (!_connectionSortedPlayers.TryGetValue(connection.id, out var player))
            {
                // since getting the friends list can be async, we can get disconnect messages before we even know who the client is
                Debug.LogWarning($"Can't Find Player For Connection: {connection.id}");
                _removedPendingConnections.Add(connection);
                return;
            }

            OnPlayerRemoved(player);
            DestroyItem(player);
            _connectionSortedPlayers.Remove(connection.id);
        }

        /// <summary>
        /// Server handler for a destroyed tank. The destroyer is credited only when it resolves and
        /// differs from the victim, so self-destruction gives no kill. The victim is always told,
        /// with a destroyer that may be null.
        /// </summary>
        private static void OnTankDestroyedServer(PlayerTank tank, TankPlayerReference playerDestroyerReference)
        {
            var tankPlayer = GetTankPlayerForReference(tank.player);
            var playerDestroyer = GetTankPlayerForReference(playerDestroyerReference);

            if (playerDestroyer != null && playerDestroyer != tankPlayer)
            {
                playerDestroyer.OnDestroyedPlayerTank(new DestroyedPlayerTankInfo(tankPlayer));
            }

            if (tankPlayer != null)
            {
                tankPlayer.OnTankDestroyedByPlayer(new DestroyedPlayerTankInfo(playerDestroyer));
            }
        }

        /// <summary>
        /// Chests take priority: an engram is checked only when CheckDropChest didn't start a drop,
        /// so one hit yields at most one of the two.
        /// </summary>
        private static void OnDestructibleObjectDamagedServer(TankPlayerReference playerReference, Vector2 destructibleObjectPosition)
        {
            var tankPlayer = GetTankPlayerForReference(playerReference);
            if (tankPlayer != null && !tankPlayer.CheckDropChest(destructibleObjectPosition))
            {
                tankPlayer.CheckDropEngram(destructibleObjectPosition);
            }
        }

        /// <summary>
        /// Follows the same chest-then-engram rule as destructible objects, using the damaged
        /// tank's remotePosition as the drop point; only the damaging player can get a drop.
        /// </summary>
        private static void OnTankDamagedServer(TankComponents.Tank tank, TankPlayerReference playerDamagerReference)
        {
            var playerDamager = GetTankPlayerForReference(playerDamagerReference);
            if (playerDamager != null && !playerDamager.CheckDropChest(tank.remotePosition))
            {
                playerDamager.CheckDropEngram(tank.remotePosition);
            }
        }

        /// <summary>
        /// Forwards level-ups to the owning player, which turns the new level into stars.
        /// </summary>
        private static void OnTankLevelUpServer(PlayerTank tank)
        {
            var tankPlayer = GetTankPlayerForReference(tank.player);
            if (tankPlayer != null)
            {
                tankPlayer.OnTankLeveledUp(tank.level);
            }
        }

        /// <summary>
        /// Value handle for a player that holds only its index, with -1 marking nullReference. Each
        /// property looks the player up again through the index map. When the player is gone, it
        /// returns a default: null, 0, false or nullReference.
        /// </summary>
        public struct TankPlayerReference
        {
            private const int _nullReferenceId = -1;
            
            /// <summary>
            /// Compares indices only, so two references to the same index are equal even after that
            /// player has been removed.
            /// </summary>
            public static bool operator ==(TankPlayerReference reference0, TankPlayerReference reference1)
            {
                return reference0._playerId == reference1._playerId;
            }

            public static bool operator !=(TankPlayerReference reference0, TankPlayerReference reference1)
            {
                return reference0._playerId != reference1._playerId;
            }

            /// <summary>
            /// A null player equals only nullReference; otherwise the index is compared with the
            /// player's id.index.
            /// </summary>
            public static bool operator ==(TankPlayerReference reference, TankPlayer player)
            {
                if (player == null)
                {
                    return reference._playerId == _nullReferenceId;
                }

                return reference._playerId == player.id.index;
            }

            public static bool operator !=(TankPlayerReference reference, TankPlayer player)
            {
                if (player == null)
                {
                    return reference._playerId != _nullReferenceId;
                }

                return reference._playerId != player.id.index;
            }
                        
            /// <summary>
            /// Builds a new handle on each access.
            /// </summary>
            public static TankPlayerReference nullReference
            {
                get
                {
                    return new TankPlayerReference(_nullReferenceId);
                }
            }

            /// <summary>
            /// Only the index is written, so a reference read on a peer resolves through that
            /// peer's own index map.
            /// </summary>
            public static void SerializeTankPlayerReference(BitWriter writer, TankPlayerReference reference)
            {
                NetworkWorldId.SerializeIdIndex(writer, reference._playerId);
            }

            public static TankPlayerReference DeserializeTankPlayerReference(BitReader reader)
            {
                return new TankPlayerReference(NetworkWorldId.DeserializeIdIndex(reader));
            }

            private int _playerId;
            public int playerId
            {
                get
                {
                    return _playerId;
                }
            }

            /// <summary>
            /// These properties look up the player when they are read, so they show its current
            /// state, not the state when the reference was made.
            /// </summary>
            public string name
            {
                get
                {
                    var player = GetTankPlayerForReference(this);
                    if (player == null)
                    {
                        return null;
                    }

                    return player.name;
                }
            }

            public string userId
            {
                get
                {
                    var player = GetTankPlayerForReference(this);
                    if (player == null)
                    {
                        return null;
                    }

                    return player.userId;
                }
            }

            public Tank tankSettings
            {
                get
                {
                    var player = GetTankPlayerForReference(this);
                    if (player == null)
                    {
                        return null;
                    }

                    return player.tankSettings;
                }
            }

            public TankPlayerTeam.TankPlayerTeamReference team
            {
                get
                {
                    var player = GetTankPlayerForReference(this);
                    if (player == null)
                    {
                        return TankPlayerTeam.TankPlayerTeamReference.nullReference;
                    }

                    return player._team;
                }
            }

            public NetworkTransportConnection owner
            {
                get
                {
                    var player = GetTankPlayerForReference(this);
                    if (player == null)
                    {
                        return null;
                    }

                    return player.id.owner;
                }
            }

            public PlayerTank.PlayerTankReference tank
            {
                get
                {
                    var player = GetTankPlayerForReference(this);
                    if (player == null)
                    {
                        return PlayerTank.PlayerTankReference.nullReference;
                    }

                    return player.tank;
                }
            }

            public int stars
            {
                get
                {
                    var player = GetTankPlayerForReference(this);
                    if (player == null)
                    {
                        return 0;
                    }

                    return player.stars;
                }
            }

            /// <summary>
            /// When the player can't be resolved, the answer falls back to whether this peer is the
            /// server.
            /// </summary>
            public bool localOwner
            {
                get
                {
                    var player = GetTankPlayerForReference(this);
                    if (player == null)
                    {
                        return SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer;
                    }

                    return player.id.localOwner;
                }
            }
            
            public bool canBeSpectated
            {
                get
                {
                    var player = GetTankPlayerForReference(this);
                    if (player == null)
                    {
                        return false;
                    }

                    return player.canBeSpectated;
                }
            }

            public bool spottedEnemy
            {
                get
                {
                    var player = GetTankPlayerForReference(this);
                    if (player == null)
                    {
                        return false;
                    }

                    return player.spottedEnemy;
                }
            }

            /// <summary>
            /// True for nullReference and also for an index whose player has been removed;
            /// isNullReference below checks only the index.
            /// </summary>
            public bool isNull
            {
                get
                {
                    if (_playerId == _nullReferenceId)
                    {
                        return true;
                    }

                    return GetTankPlayerForReference(this) == null;
                }
            }

            public bool isNullReference
            {
                get
                {
                    return _playerId == -1;
                }
            }
            
            /// <summary>
            /// A null player gives nullReference; otherwise the player's id.index at this moment is
            /// stored.
            /// </summary>
            public TankPlayerReference(TankPlayer player)
            {
                if (player == null)
                {
                    _playerId = _nullReferenceId;
                    return;
                }
                _playerId = player.id.index;
            }

            private TankPlayerReference(int playerId)
            {
                _playerId = playerId;
            }
            
            /// <summary>
            /// Does nothing if the player is gone; otherwise defers to the player, which itself
            /// skips players without a backend user id.
            /// </summary>
            public void GiveBattleRoyaleReward()
            {
                var player = GetTankPlayerForReference(this);
                if (player == null)
                {
                    return;
                }

                player.GiveBattleRoyaleReward();
            }

            /// <summary>
            /// Equality and the hash use the index alone, consistent with the == operators.
            /// </summary>
            public override bool Equals(object obj)
            {
                return ((TankPlayerReference)obj)._playerId == _playerId;
            }

            public override int GetHashCode()
            {
                return _playerId;
            }
        }

        /// <summary>
        /// Sets up each player's inventories and timers. The chest and engram timers start one
        /// interval from now, so a new player can't get a regular drop right away. _lastDeathTime
        /// starts at float.MinValue so the first spawn has no respawn wait.
        /// </summary>
        public TankPlayer()
        {
            upgradeProgressionCollection = new TankUpgradeProgressCollection();
            chestInventory = new ChestInventory();
            playerProgress = new PlayerProgress();
            emojiInventory = new EmojiInventory();
            _nextChestDropTime = Time.time + chestDropInterval;
            _nextEngramDropTime = Time.time + TankPartyServerVars.vars.engramDropRate;

            _spectateTargetInterpolator = new SpectateTargetInterpolator(this);
            
            _tank = PlayerTank.PlayerTankReference.nullReference;
            _team = TankPlayerTeam.TankPlayerTeamReference.nullReference;
            _respawnDelay = (byte)TankPartyServerVars.vars.respawnDelay;
            _tankSettings = null;
            _lastDeathTime = float.MinValue;

            _changeTankSettingsRequestMessageHandler = new NetworkWorldIdMessageHandlerDelayed<ChangeTankSettingsRequest>(id, OnChangeTankSettingsRequestReceived);
            _createTeamRequest = new NetworkWorldIdMessageHandlerDelayed<EmptyRequest>(id, OnCreateTeamRequestReceived);
            _joinTeamRequestMessageHandler = new NetworkWorldIdMessageHandlerDelayed<TeamRequest>(id, OnJoinTeamRequestReceived);
            _leaveTeamRequestMessageHandler = new NetworkWorldIdMessageHandlerDelayed<EmptyRequest>(id, OnLeaveTeamRequestReceived);
            _spectatePlayerRequestMessageHandler = new NetworkWorldIdMessageHandlerDelayed<SpectatePlayerRequest>(id, OnSpectatePlayerRequestReceived);
            _spectateSpawnPointRequest = new NetworkWorldIdMessageHandlerDelayed<EmptyRequest>(id, OnSpectateSpawnPointRequestReceived);
            _spectateBestTargetRequest = new NetworkWorldIdMessageHandlerDelayed<EmptyRequest>(id, OnSpectateBestTargetRequestReceived);
            _spawnTankRequestMessageHandler = new NetworkWorldIdMessageHandlerDelayed<SpawnTankRequest>(id, OnSpawnTankRequestReceived);
            _selfDestructTankRequestMessageHandler = new NetworkWorldIdMessageHandlerDelayed<EmptyRequest>(id, OnSelfDestructTankRequestReceived);
            _startViewingTeamsListRequestMessageHandler = new NetworkWorldIdMessageHandlerDelayed<EmptyRequest>(id, OnStartViewingTeamsListRequestReceived);
            _stopViewingTeamsListRequestMessageHandler = new NetworkWorldIdMessageHandlerDelayed<EmptyRequest>(id, OnStopViewingTeamsListRequestReceived);
            _startViewingTeamRequestMessageHandler = new NetworkWorldIdMessageHandlerDelayed<TeamRequest>(id, OnStartViewingTeamRequestReceived);
            _stopViewingTeamRequestMessageHandler = new NetworkWorldIdMessageHandlerDelayed<TeamRequest>(id, OnStopViewingTeamRequestReceived);
            _useEmojiEventRequestMessageHandler = new NetworkWorldIdMessageHandlerDelayed<UseEmojiRequest>(id, OnUseEmojiRequestReceived);
            _stopIdlingRequestMessageHandler = new NetworkWorldIdMessageHandlerDelayed<EmptyRequest>(id, OnStopIdlingRequestReceived);
            
            _setTankSettingsMessageHandler = new NetworkWorldIdMessageHandlerDelayed<SetTankSettings>(id, OnSetTankSettingsMessageReceived);
            _setTeamMessageHandler = new NetworkWorldIdMessageHandlerDelayed<SetTeam>(id, OnSetTeamMessageReceived);
            _setTankMessageHandler = new NetworkWorldIdMessageHandlerDelayed<SetTank>(id, OnSetTankMessageReceived);
            _setStarsMessageHandler = new NetworkWorldIdMessageHandlerDelayed<SetStars>(id, OnSetStarsMessageReceived);
            _setRespawnDelayMessageHandler = new NetworkWorldIdMessageHandlerDelayed<SetRespawnDelay>(id, OnSetRespawnDelayMessageReceived);
            _setSpectateTargetMessageHandler = new NetworkWorldIdMessageHandlerDelayed<SetSpectateTarget>(id, OnSetSpectateTargetMessageReceived);
            _clearSpectateTargetMessageHandler = new NetworkWorldIdMessageHandlerDelayed<ClearSpectateTarget>(id, OnClearSpectateTargetMessageReceived);
            _destroyedPlayerTankMessageHandler = new NetworkWorldIdMessageHandlerDelayed<DestroyedPlayerTank>(id, OnDestroyedPlayerTankMessageReceived);
            _tankDestroyedByPlayerMessageHandler = new NetworkWorldIdMessageHandlerDelayed<DestroyedPlayerTank>(id, OnTankDestroyedByPlayerMessageReceived);
            _changeSpottedEnemyRequestHandler = new NetworkWorldIdMessageHandlerDelayed<ChangeSpottedEnemyRequest>(id, OnChangeSpottedEnemyRequestReceived);
            _setSpottedEnemyMessageHandler = new NetworkWorldIdMessageHandlerDelayed<SetSpottedEnemy>(id, OnSetSpottedEnemyMessageReceived);
            _refreshPlayerDataRequestHandler = new NetworkWorldIdMessageHandlerDelayed<EmptyRequest>(id, OnRefreshPlayerDataRequestReceived);
            _chestDroppedMessageHandler = new NetworkWorldIdMessageHandlerDelayed<ChestDropped>(id, OnChestDroppedMessageReceived);
            _engramDroppedMessageHandler = new NetworkWorldIdMessageHandlerDelayed<EngramDropped>(id, OnEngramDroppedMessageReceived);
            _spawnTankFailedMessageHandler = new NetworkWorldIdMessageHandlerDelayed<SpawnTankFailed>(id, OnSpawnTankFailedMessageReceived);
            _starEarnedMessageHandler = new NetworkWorldIdMessageHandlerDelayed<StarEarned>(id, OnStarEarnedMessageReceived);
            _changeTankUpgradeLevelRequestMessageHandler = new NetworkWorldIdMessageHandlerDelayed<ChangeTankUpgradeLevelRequest>(id, OnChangeTankUpgradeLevelRequestReceived);
            // Recorded last; UpdatePlayers uses it to find players that never chose tank settings.
            _creationTime = Time.time;
        }

        public string name { get; protected set; }
        public string userId { get; protected set; }
        public int stars { get; protected set; }

        /// <summary>
        /// Applied only when id.localAuthority holds; other peers ignore writes without error. An
        /// unchanged value queues nothing, and a change is broadcast with SetRespawnDelay.
        /// </summary>
        public byte respawnDelay
        {
            get
            {
                return _respawnDelay;
            }
            set
            {
                if (!id.localAuthority)
                {
                    return;
                }

                if (_respawnDelay == value)
                {
                    return;
                }

                _respawnDelay = value;
                _setRespawnDelayMessageHandler.QueueMessage().respawnDelay = _respawnDelay;
            }
        }

        public TankUpgradeProgressCollection upgradeProgressionCollection { get; protected set; }
        public ChestInventory chestInventory { get; protected set; }
        public PlayerProgress playerProgress { get; protected set; }
        public EmojiInventory emojiInventory { get; protected set; }

        /// <summary>
        /// The camera follows the interpolated spectate position and is given zero velocity and a
        /// fixed radius.
        /// </summary>
        UnityEngine.Vector3 ICameraFollowTarget.cameraFollowPosition { get { return _spectateTargetInterpolator.position; }}
        UnityEngine.Vector3 ICameraFollowTarget.cameraFollowVelocity { get { return UnityEngine.Vector3.zero; }}
        float ICameraFollowTarget.cameraFollowRadius { get { return defaultCameraFollowRadius; }}
        
        bool INetworkWorldConnectionVisibilityProvider.IsConnectionVisible(NetworkTransportConnection connection)
        {
            return IsVisibleToConnection(connection);
        }

        public Vector2 position
        {
            get
            {
                return _spectateTargetInterpolator.position;
            }
        }

        /// <summary>
        /// As a spectate target, a player is represented by its tank's transform and becomes
        /// unavailable once that transform is null. delayChange makes Update clear the target and
        /// wait rather than switch at once.
        /// </summary>
        Transform ISpectateTarget.transform
        {
            get
            {
                return tank.transform;
            }
        }
        
        bool ISpectateTarget.unavailable
        {
            get
            {
                return tank.transform == null;
            }
        }

        bool ISpectateTarget.delayChange
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Off the authority this only queues a request and returns true without knowing the
        /// outcome. On the authority it creates the team and, on success, goes through
        /// OnTeamChanged so the spectate target and the peers are updated.
        /// </summary>
        public bool CreateTeam()
        {
            if (!id.localAuthority)
            {
                _createTeamRequest.QueueMessage();
                return true;
            }

            var reference = CreateTeam(this);
            if (!reference.isNullReference)
            {
                OnTeamChanged(reference);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Ignored when the value is unchanged or while a tank exists. The authority applies the
        /// new value and broadcasts it. Other peers only send a request and keep the old value
        /// until the SetTankSettings message comes back.
        /// </summary>
        public Tank tankSettings
        {
            get
            {
                return _tankSettings;
            }

            set
            {
                if (_tankSettings == value || !canChangeTankSettings)
                {
                    return;
                }

                if (id.localAuthority)
                {
                    SetTankSettings(value);
                    _setTankSettingsMessageHandler.QueueMessage().settings = _tankSettings;
                }
                else
                {
                    _changeTankSettingsRequestMessageHandler.QueueMessage().settings = value;
                }
            }
        }

        /// <summary>
        /// The local value changes at once on either side. The server broadcasts it, while a client
        /// sends a request. The server's handler then writes this same property, which broadcasts
        /// only if the server's own value differed.
        /// </summary>
        public bool spottedEnemy
        {
            get
            {
                return _spottedEnemy;
            }
            set
            {
                if (_spottedEnemy == value)
                {
                    return;
                }
                
                _spottedEnemy = value;

                if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer)
                {
                    _setSpottedEnemyMessageHandler.QueueMessage().spottedEnemy = _spottedEnemy;
                }
                else
                {
                    _changeSpottedEnemyRequestHandler.QueueMessage().spottedEnemy = _spottedEnemy;
                }
            }
        }

        public TankPlayerTeam.TankPlayerTeamReference team
        {
            get
            {
                return _team;
            }
        }

        public PlayerTank.PlayerTankReference tank
        {
            get
            {
                return _tank;
            }
        }

        /// <summary>
        /// False when the team doesn't resolve; otherwise compares the team owner reference with
        /// this player.
        /// </summary>
        public bool ownsTeam
        {
            get
            {
                if (_team.isNull)
                {
                    return false;
                }
                
                return _team.owner == this;
            }
        }

        /// <summary>
        /// Settings can change only while no tank is spawned; canBeSpectated below is its exact
        /// opposite.
        /// </summary>
        public bool canChangeTankSettings
        {
            get
            {
                return _tank.isNullReference;
            }
        }
        
        public bool canBeSpectated
        {
            get
            {
                return !_tank.isNullReference;
            }
        }

        public ISpectateTarget currentSpectateTarget
        {
            get
            {
                return _spectateTarget;
            }
        }

        /// <summary>
        /// Both terms use realtimeSinceStartup. Example: a death at 100 s with a 5 s delay, read at
        /// 103 s, gives 2 s; from 105 s on the clamp keeps it at 0.
        /// </summary>
        public float timeUntilNextRespawn
        {
            get
            {
                return Mathf.Max(_lastDeathTime + _respawnDelay - Time.realtimeSinceStartup, 0f);
            }
        }

        /// <summary>
        /// Same split as CreateTeam: a queued request always returns true, while on the authority
        /// AddToTeam must succeed before the change is applied and broadcast.
        /// </summary>
        public bool JoinTeam(TankPlayerTeam.TankPlayerTeamReference team)
        {
            if (!id.localAuthority)
            {
                _joinTeamRequestMessageHandler.QueueMessage().team = team;
                return true;
            }

            if (AddToTeam(this, team))
            {
                OnTeamChanged(team);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false at once when the player has no team, on either side. On success the team
        /// becomes nullReference, and OnTeamChanged still runs SetBestSpectateTarget against that
        /// null team.
        /// </summary>
        public bool LeaveTeam()
        {
            if (_team.isNullReference)
            {
                return false;
            }

            if (!id.localAuthority)
            {
                _leaveTeamRequestMessageHandler.QueueMessage();
                return true;
            }

            if (RemoveFromTeam(this))
            {
                OnTeamChanged(TankPlayerTeam.TankPlayerTeamReference.nullReference);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The server spawns directly. A client first runs the same CheckTankSpawn locally so it
        /// doesn't send useless requests. The request carries only the position, and the server's
        /// handler calls SpawnTankServer without force, so a forced spawn can't be requested
        /// remotely.
        /// </summary>
        public bool SpawnTank(Vector2 position, bool force = false)
        {
            if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer)
            {
                return SpawnTankServer(position, force);
            }

            if (!CheckTankSpawn(position, force))
            {
                return false;
            }

            _spawnTankRequestMessageHandler.QueueMessage().position = position;
            return true;
        }

        /// <summary>
        /// Ignored while this player has a tank, for itself, and for nullReference. The server
        /// requires a resolvable, spectatable player. A client rejects only players it knows can't
        /// be spectated and leaves the final check to the server.
        /// </summary>
        public void SpectatePlayer(TankPlayerReference player)
        {
            if (!_tank.isNullReference)
            {
                return;
            }

            if (player == this)
            {
                return;
            }

            if (player.isNullReference)
            {
                return;
            }
            
            var tankPlayer = GetTankPlayerForReference(player);
            if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer)
            {
                if (tankPlayer == null || !tankPlayer.canBeSpectated)
                {
                    return;
                }

                SetSpectateTarget(tankPlayer);
            }
            else
            {
                if (tankPlayer != null && !tankPlayer.canBeSpectated)
                {
                    return;
                }

                _spectatePlayerRequestMessageHandler.QueueMessage().player = player;
            }
        }

        /// <summary>
        /// The server picks a random spawn point and passes the current target when it is a spawn
        /// point; clients ask the server. Ignored while a tank exists.
        /// </summary>
        public void SpectateRandomSpawnPoint()
        {
            if (!_tank.isNullReference)
            {
                return;
            }

            if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer)
            {
                SetSpectateTarget(SpawnPoint.GetRandomSpawnPoint(currentSpectateTarget as SpawnPoint));
            }
            else
            {
                _spectateSpawnPointRequest.QueueMessage();
            }
        }

        /// <summary>
        /// Same split as SpectateRandomSpawnPoint, but the server uses SetBestSpectateTarget, which
        /// prefers a spectatable teammate.
        /// </summary>
        public void SpectateBestTarget()
        {
            if (!_tank.isNullReference)
            {
                return;
            }

            if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer)
            {
                SetBestSpectateTarget();
            }
            else
            {
                _spectateBestTargetRequest.QueueMessage();
            }
        }

        /// <summary>
        /// The authority only stores the flag; the team list visibility provider reads it per
        /// connection.
        /// </summary>
        public void StartViewingTeamsList()
        {
            if (!id.localAuthority)
            {
                _startViewingTeamsListRequestMessageHandler.QueueMessage();
            }
            else
            {
                _viewingTeamList = true;
            }
        }

        public void StopViewingTeamsList()
        {
            if (!id.localAuthority)
            {
                _stopViewingTeamsListRequestMessageHandler.QueueMessage();
            }
            else
            {
                _viewingTeamList = false;
            }
        }

        /// <summary>
        /// On the authority this forwards to the static team-viewing helpers; elsewhere it is sent
        /// as a request.
        /// </summary>
        public void StartViewingTeam(TankPlayerTeam.TankPlayerTeamReference team)
        {
            if (!id.localAuthority)
            {
                _startViewingTeamRequestMessageHandler.QueueMessage().team = team;
            }
            else
            {
                StartViewingTeam(this, team);
            }
        }

        public void StopViewingTeam(TankPlayerTeam.TankPlayerTeamReference team)
        {
            if (!id.localAuthority)
            {
                _stopViewingTeamRequestMessageHandler.QueueMessage().team = team;
            }
            else
            {
                StopViewingTeam(this, team);
            }
        }

        /// <summary>
        /// Needs a tank that resolves. A client forwards the request, and the authority repeats the
        /// null and tank checks before the ownership check.
        /// </summary>
        public void UseEmoji(EmojiSettings emoji)
        {
            if (emoji == null || _tank.isNull)
            {
                return;
            }

            if (!id.localAuthority)
            {
                _useEmojiEventRequestMessageHandler.QueueMessage().emoji = emoji;
                return;
            }

            // The ownership check runs on the authority and applies only to backend users, whose
            // emojiInventory was refreshed from the backend.
            if (id.owner != null && !string.IsNullOrEmpty(id.owner.userId) && !emojiInventory.emojis[emoji.index].owned)
            {
                return;
            }

            _tank.UseEmoji(emoji);
        }

        /// <summary>
        /// The authority acts on the tank reference directly; a client sends a request.
        /// </summary>
        public void SelfDestructTank()
        {
            if (!id.localAuthority)
            {
                _selfDestructTankRequestMessageHandler.QueueMessage();
            }
            else
            {
                tank.SelfDestruct();
            }
        }

        /// <summary>
        /// On the authority this marks backend data stale, so the next SpawnTankServer fetches it
        /// again before spawning.
        /// </summary>
        public void RefreshUserData()
        {
            if (!id.localAuthority)
            {
                _refreshPlayerDataRequestHandler.QueueMessage();
            }
            else
            {
                _playerDataUpToDate = false;
            }
        }

        /// <summary>
        /// Backend users read from their own upgrade collection, which SpawnTankServer refreshes;
        /// everyone else reads the static SocialUserTankUpgradeProgressCollection.
        /// </summary>
        public int GetUpgradeLevelForTankSettings(Tank settings)
        {
            if (id.owner != null && !string.IsNullOrEmpty(id.owner.userId))
            {
                return upgradeProgressionCollection[settings].upgradeLevel;
            }

            return SocialUserTankUpgradeProgressCollection.progressionCollection[settings].upgradeLevel;
        }

        /// <summary>
        /// Uses the same source split; the player counts as in the tutorial while tutorialIndex is
        /// below 2.
        /// </summary>
        public bool GetTutorial()
        {
            if (id.owner != null && !string.IsNullOrEmpty(id.owner.userId))
            {
                return playerProgress.tutorialIndex < 2;
            }

            return SocialUserTankUpgradeProgressCollection.playerProgress.tutorialIndex < 2;
        }

        /// <summary>
        /// A client records the level locally and sends it; the receiving handler clamps it, so 15
        /// becomes 10. The authority stores its value unclamped.
        /// </summary>
        public void SetUpgradeLevel(int upgradeLevel)
        {
            if (!id.localAuthority)
            {
                _upgradeLevel = upgradeLevel;
                _changeTankUpgradeLevelRequestMessageHandler.QueueMessage().upgradeLevel = upgradeLevel;
                return;
            }

            _upgradeLevel = upgradeLevel;
        }

        /// <summary>
        /// Decides whether this player can serve as a spawn point for another: never for itself,
        /// and only for a player whose team reference equals this one's.
        /// </summary>
        public bool IsValidSpawnPointForPlayer(TankPlayer player)
        {
            if (player == this)
            {
                return false;
            }

            return player.team == team;
        }
        
        /// <summary>
        /// Only the authority can rename, and no message is queued, so peers get the name through
        /// SerializeNetworkState.
        /// </summary>
        public void SetName(string playerName)
        {
            if (!id.localAuthority)
            {
                return;
            }
            name = playerName;
        }

        /// <summary>
        /// Visual only: creates the chest's in-game drop effect at the position and hands it the
        /// tank transform and a callback that raises onChestCollected. When the tank transform is
        /// null, nothing is shown or raised.
        /// </summary>
        public void DropChest(Chest chest, Vector2 position)
        {
            var tankTransform = _tank.transform;
            if (tankTransform != null)
            {
                var effect = SingletonMonoBehaviour<EffectsManager>.instance.CreateEffect(
                    SingletonMonoBehaviour<EffectsManager>.instance.GetEffectId(chest.inGameDrop), position);
                (effect as InGameDrop).Drop(tankTransform, () => { onChestCollected?.Invoke(chest); });
            }
        }

        /// <summary>
        /// Sent only from a peer without local authority; on the authority the call does nothing.
        /// </summary>
        public void SendStopIdlingRequest()
        {
            if (!id.localAuthority)
            {
                _stopIdlingRequestMessageHandler.QueueMessage();
            }
        }

        /// <summary>
        /// Only for backend users. After a successful backend reward, the engram is announced with
        /// an EngramDropped message at a random point within 10 units of the origin.
        /// </summary>
        public void GiveBattleRoyaleReward()
        {
            if (id.owner == null || string.IsNullOrEmpty(id.owner.userId))
            {
                return;
            }

            BackendServerAPI.GivePlayerBattleRoyaleReward(id.owner.userId, TankPartyServerVars.vars.scriptPassword, result =>
            {
                if (result.error)
                {
                    return;
                }

                var position = UnityEngine.Random.insideUnitCircle * 10f;
                
                var message = _engramDroppedMessageHandler.QueueMessage();
                message.engram = Drop<Engram>.Get(result.engramName, out message.tier);
                message.position = position;
            });
        }
        
        /// <summary>
        /// Writes the full state for a connection: user id and name through the string registry
        /// keyed by this player's index, then settings, team, tank, stars and respawn delay.
        /// DeserializeNetworkState must read in exactly this order. stars is cast to byte, so a
        /// receiver sees the value modulo 256.
        /// </summary>
        protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
        {
            NetworkWorldStringRegistry.WriteUserId(writer, connection, id.index, userId);
            NetworkWorldStringRegistry.WriteString(writer, connection, id.index, name);
            Tank.WriteTankSettings(writer, _tankSettings);
            TankPlayerTeam.SerializeTankPlayerTeamReference(writer, _team);
            PlayerTank.PlayerTankReference.SerializeTankReference(writer, _tank);
            writer.Write((byte)stars);
            writer.Write(_respawnDelay);
        }

        /// <summary>
        /// Reads the fields in the same order SerializeNetworkState wrote them, then registers the
        /// player in this peer's index map and raises onPlayerAdded.
        /// </summary>
        protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
        {
            userId = NetworkWorldStringRegistry.ReadUserId(reader, id.index);
            name = NetworkWorldStringRegistry.ReadString(reader, id.index);
            _tankSettings = Tank.ReadTankSettings(reader);
            _team = TankPlayerTeam.DeserializeTankPlayerTeamReference(reader);
            _tank = PlayerTank.PlayerTankReference.DeserializeTankReference(reader);
            stars = reader.ReadByte();
            _respawnDelay = reader.ReadByte();
            OnPlayerAdded(this);
        }

        /// <summary>
        /// Runs the base removal first, then removes the player from the index map and raises
        /// onPlayerRemoved.
        /// </summary>
        protected override void DeserializeNetworkRemovalData(BitReader reader, float messageDelay)
        {
            base.DeserializeNetworkRemovalData(reader, messageDelay);
            OnPlayerRemoved(this);
        }

        /// <summary>
        /// Spectate selection runs only on the authority. An unavailable target is either cleared,
        /// so a new one is picked after spectateTargetSelectDuration, or replaced at once,
        /// depending on delayChange. With no target, a new one is chosen once
        /// _spectateTargetSelectTime passes, and SpectateBestTarget does nothing while this player
        /// has its own tank. The interpolator advances on every peer.
        /// </summary>
        protected void Update()
        {
            if (id.localAuthority)
            {
                if (_spectateTarget != null)
                {
                    if (_spectateTarget.unavailable)
                    {
                        if (_spectateTarget.delayChange)
                        {
                            ClearSpectateTarget();
                        }
                        else
                        {
                            SpectateBestTarget();
                        }
                    }
                }
                else if (_spectateTargetSelectTime <= Time.time)
                {
                    SpectateBestTarget();
                }
            }
            
            _spectateTargetInterpolator.UpdatePosition();
        }
        
        /// <summary>
        /// Checks the spawn first. For backend users with stale data it fetches combined info, and
        /// the tank is created inside the callback after inventories, progress and emojis are
        /// refreshed. If the fetch fails, the tank is still created with the data already held. The
        /// return value only says the spawn passed the checks, because the actual spawn may come
        /// later and fail in CreateTankAtPosition.
        /// </summary>
        protected bool SpawnTankServer(Vector2 position, bool force = false)
        {
            if (!CheckTankSpawn(position, force))
            {
                SendTankSpawnFailedMessage(SpawnTankFailedReason.None);
                return false;
            }
        
            if (id.owner != null && !string.IsNullOrEmpty(id.owner.userId) && !_playerDataUpToDate)
            {

                BackendServerAPI.GetPlayerCombinedInfo(id.owner.userId, result =>
                {
                    try
                    {
                        // All parts must be present and error unset. Otherwise nothing is
                        // refreshed and _playerDataUpToDate stays false, so the next spawn tries
                        // again.
                        if (result != null && result.inventoryItems != null && result.playerData != null && result.memberships != null && !result.error)
                        {
                            _playerDataUpToDate = true;
                            upgradeProgressionCollection.RefreshProgress(result.inventoryItems, null);
                            chestInventory.RefreshChests(result.playerData);
                            playerProgress.RefreshProgress(result.playerData, result.memberships);
                            emojiInventory.RefreshInventory(result.inventoryItems);
                        }
                        else
                        {
                            Debug.Log($"Couldn't Get Player Combined Info: {id.owner.userId}");
                        }
                    
                        CreateTankAtPosition(position);
                    }
                    catch(Exception e)
                    {
                        Debug.Log("Exception in player combined info: " + e.Message);
                    }
                }); 
            }
            else
            {
                CreateTankAtPosition(position);
            }

            return true;
        }

        /// <summary>
        /// Checks in order: settings chosen and no tank alive, then, unless forced, a valid
        /// location near the spectate target and an elapsed respawn delay.
        /// </summary>
        protected bool CheckTankSpawn(Vector2 position, bool force)
        {
            if (_tankSettings == null)
            {
                return false;
            }

            if (!_tank.isNullReference)
            {
                return false;
            }
            
            if (!force)
            {
                if (!IsValidSpawnLocation(position))
                {
                    return false;
                }

                if (timeUntilNextRespawn > 0f)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Queued only when id.localOwner is false, so a locally owned player gets no
        /// onSpawnTankFailed from this path.
        /// </summary>
        protected void SendTankSpawnFailedMessage(SpawnTankFailedReason reason)
        {
            if (!id.localOwner)
            {
                _spawnTankFailedMessageHandler.QueueMessage().reason = reason;
            }
        }

        /// <summary>
        /// Server side for the killer: queues the kill event for peers and raises it locally.
        /// </summary>
        protected void OnDestroyedPlayerTank(DestroyedPlayerTankInfo info)
        {
            _destroyedPlayerTankMessageHandler.QueueMessage().info = info;
            onDestroyedPlayerTank?.Invoke(info);
        }

        /// <summary>
        /// Server side for the victim. Clearing the tank also clears the spectate target, and stars
        /// reset to 0. The death time uses realtimeSinceStartup to match timeUntilNextRespawn. A
        /// recorded killer starts the timed clear.
        /// </summary>
        protected void OnTankDestroyedByPlayer(DestroyedPlayerTankInfo info)
        {
            SetTank(PlayerTank.PlayerTankReference.nullReference);
            SetStars(0);
            
            if (info.player != this)
            {
                _killer = info.player;
            }

            _lastDeathTime = Time.realtimeSinceStartup;

            _tankDestroyedByPlayerMessageHandler.QueueMessage().info = info;

            if (!_killer.isNullReference)
            {
                CoroutineHelper.StartCoroutineOnInstance(DelayedClearKiller());
            }
            
            onStarsChanged?.Invoke();
            onTankDestroyedByPlayer?.Invoke(info);
        }

        /// <summary>
        /// Stars run one ahead of the level, so level 0 gives 1 star and level 3 gives 4. Backend
        /// users also get stars from the backend, and the total it returns is sent to peers as
        /// StarEarned, cast to ushort.
        /// </summary>
        protected void OnTankLeveledUp(int level)
        {
            if (id.owner != null && !string.IsNullOrEmpty(id.owner.userId))
            {
                BackendServerAPI.GivePlayerStars(id.owner.userId, TankPartyServerVars.vars.scriptPassword, level, result =>
                {
                    if (result.error)
                    {
                        return;
                    }

                    _starEarnedMessageHandler.QueueMessage().stars = (ushort)result.stars;
                });
            }

            SetStars(level + 1);
        }

        /// <summary>
        /// Server-side setter that updates, broadcasts and raises onStarsChanged in that order.
        /// </summary>
        protected void SetStars(int stars)
        {
            this.stars = stars;
            _setStarsMessageHandler.QueueMessage().stars = stars;
            onStarsChanged?.Invoke();
        }

        /// <summary>
        /// Returns true once a drop has started, which stops the caller from also trying an engram.
        /// Guests and players whose chest inventory is full get nothing. While tutorialIndex is
        /// below 2, one tutorial chest is given only if the inventory is empty and no request is
        /// pending. Otherwise the 180-second timer applies, and it is advanced before the backend
        /// call, so a failed call still uses up the interval.
        /// </summary>
        protected bool CheckDropChest(Vector2 position)
        {
            if (id.owner == null || string.IsNullOrEmpty(id.owner.userId) || chestInventory.chestsFull)
            {
                return false;
            }

            if (playerProgress.tutorialIndex < 2)
            {
                if (chestInventory.chestCount > 0)
                {
                    return false;
                }

                if (_droppingTutorialChest)
                {
                    return false;
                }

                _droppingTutorialChest = true;
                BackendServerAPI.GivePlayerTutorialChest(id.owner.userId, result =>
                {
                    if (result.error)
                    {
                        _droppingTutorialChest = false;
                        return;
                    }
                    
                    // After the slots are refreshed from the result, the tutorial chest is read
                    // from slot 0.
                    chestInventory.RefreshChests(result.chestSlotsJson);
                    playerProgress.OnTutorialChestGiven(result);
                    var message = _chestDroppedMessageHandler.QueueMessage();
                    var chest = chestInventory.GetChest(0);
                    message.chest = chest.chest;
                    message.tier = chest.tier;
                    message.slotIndex = 0;
                    message.position = position;
                    message.locked = chest.state == ChestInventoryChestState.Locked;
                    _droppingTutorialChest = false;
                });

                return true;
            }
            
            if (_nextChestDropTime > Time.time)
            {
                return false;
            }

            _nextChestDropTime = Time.time + chestDropInterval;
            // The message carries the slot index the backend reported, and
            // OnChestDroppedMessageReceived passes it on together with tier and lock state.
            BackendServerAPI.GivePlayerChest(id.owner.userId, TankPartyServerVars.vars.scriptPassword, result =>
            {
                if (result.error)
                {
                    return;
                }

                chestInventory.RefreshChests(result.chestSlotsJson);
                var message = _chestDroppedMessageHandler.QueueMessage();
                var chest = chestInventory.GetChest(result.chestIndex);
                message.chest = chest.chest;
                message.tier = chest.tier;
                message.slotIndex = result.chestIndex;
                message.position = position;
                message.locked = chest.state == ChestInventoryChestState.Locked;
            });

            return true;
        }

        /// <summary>
        /// Checks the timer first, then the backend user, so the timer is never advanced for
        /// guests. The interval comes from server vars and is used up before the backend responds.
        /// </summary>
        protected bool CheckDropEngram(Vector2 position)
        {
            if (_nextEngramDropTime > Time.time)
            {
                return false;
            }

            if (id.owner == null || string.IsNullOrEmpty(id.owner.userId))
            {
                return false;
            }

            _nextEngramDropTime = Time.time + TankPartyServerVars.vars.engramDropRate;
            BackendServerAPI.GivePlayerEngram(id.owner.userId, TankPartyServerVars.vars.scriptPassword, result =>
            {
                if (result.error)
                {
                    return;
                }

                var message = _engramDroppedMessageHandler.QueueMessage();
                message.engram = Drop<Engram>.Get(result.engramName, out message.tier);
                message.position = position;
            });

            return true;
        }

        /// <summary>
        /// Authority handler for client requests; it checks canChangeTankSettings again and goes
        /// through the setter, which then broadcasts.
        /// </summary>
        protected void OnChangeTankSettingsRequestReceived(ChangeTankSettingsRequest message, float timeSinceMessageReceived)
        {
            if (canChangeTankSettings)
            {
                tankSettings = message.settings;
            }
        }
        
        /// <summary>
        /// The request handlers below call the public methods again on the authority, so local and
        /// remote callers go through the same checks.
        /// </summary>
        protected void OnCreateTeamRequestReceived(EmptyRequest message, float timeSinceMessageReceived)
        {
            CreateTeam();
        }

        protected void OnJoinTeamRequestReceived(TeamRequest message, float timeSinceMessageReceived)
        {
            JoinTeam(message.team);
        }

        protected void OnLeaveTeamRequestReceived(EmptyRequest message, float timeSinceMessageReceived)
        {
            LeaveTeam();
        }

        protected void OnSpectatePlayerRequestReceived(SpectatePlayerRequest message, float timeSinceMessageReceived)
        {
            SpectatePlayer(message.player);
        }

        protected void OnSpectateSpawnPointRequestReceived(EmptyRequest message, float timeSinceMessageReceived)
        {
            SpectateRandomSpawnPoint();
        }

        protected void OnSpectateBestTargetRequestReceived(EmptyRequest message, float timeSinceMessageReceived)
        {
            SpectateBestTarget();
        }

        protected void OnSpawnTankRequestReceived(SpawnTankRequest message, float timeSinceMessageReceived)
        {
            SpawnTankServer(message.position);
        }

        protected void OnSelfDestructTankRequestReceived(EmptyRequest message, float timeSinceMessageReceived)
        {
            SelfDestructTank();
        }

        protected void OnStartViewingTeamsListRequestReceived(EmptyRequest message, float timeSinceMessageReceived)
        {
            StartViewingTeamsList();
        }

        protected void OnStopViewingTeamsListRequestReceived(EmptyRequest message, float timeSinceMessageReceived)
        {
            StopViewingTeamsList();
        }

        protected void OnStartViewingTeamRequestReceived(TeamRequest message, float timeSinceMessageReceived)
        {
            StartViewingTeam(message.team);
        }

        protected void OnStopViewingTeamRequestReceived(TeamRequest message, float timeSinceMessageReceived)
        {
            StopViewingTeam(message.team);
        }

        protected void OnUseEmojiRequestReceived(UseEmojiRequest message, float timeSinceMessageReceived)
        {
            UseEmoji(message.emoji);
        }
        
        protected void OnStopIdlingRequestReceived(EmptyRequest message, float timeSinceMessageReceived)
        {

        }

        protected void OnSetNameMessageCreated(SetName message)
        {
            message.id = id;
        }

        /// <summary>
        /// The receiving-side handlers from here apply the broadcast state without broadcasting
        /// again.
        /// </summary>
        protected void OnSetTeamMessageReceived(SetTeam message, float timeSinceMessageReceived)
        {
            SetTeam(message.team);
        }

        protected void OnSetTankSettingsMessageReceived(SetTankSettings message, float timeSinceMessageReceived)
        {
            SetTankSettings(message.settings);
        }

        /// <summary>
        /// Replays the sender's tween: the same normalizedDistance gives the same duration, and 0
        /// means snap. _spectateTarget is set first because SetViewTarget reads it through the
        /// interpolator.
        /// </summary>
        protected void OnSetSpectateTargetMessageReceived(SetSpectateTarget message, float timeSinceMessageReceived)
        {
            _spectateTarget = message.target;
            SetViewTarget(_spectateTarget.transform, message.normalizedDistance);

            onSpectateTargetChanged?.Invoke(_spectateTarget);
        }

        protected void OnClearSpectateTargetMessageReceived(ClearSpectateTarget message, float timeSinceMessageReceived)
        {
            _spectateTarget = null;
            _spectateTargetInterpolator.Snap();

            onSpectateTargetChanged?.Invoke(null);
        }

        protected void OnDestroyedPlayerTankMessageReceived(DestroyedPlayerTank message, float timeSinceMessageReceived)
        {
            onDestroyedPlayerTank?.Invoke(message.info);
        }

        /// <summary>
        /// Moves the death time back by the delivery delay so the respawn countdown lines up with
        /// the server's.
        /// </summary>
        protected void OnTankDestroyedByPlayerMessageReceived(DestroyedPlayerTank message, float timeSinceMessageReceived)
        {
            _lastDeathTime = Time.realtimeSinceStartup - timeSinceMessageReceived;
            onTankDestroyedByPlayer?.Invoke(message.info);
        }

        protected void OnSetTankMessageReceived(SetTank message, float timeSinceMessageReceived)
        {
            _tank = message.tankReference;
        }

        protected void OnSetStarsMessageReceived(SetStars message, float timeSinceMessageReceived)
        {
            stars = message.stars;
        }

        protected void OnSetRespawnDelayMessageReceived(SetRespawnDelay message, float timeSinceMessageReceived)
        {
            _respawnDelay = message.respawnDelay;
        }

        protected void OnChangeSpottedEnemyRequestReceived(ChangeSpottedEnemyRequest message, float timeSinceMessageReceived)
        {
            spottedEnemy = message.spottedEnemy;
        }

        /// <summary>
        /// Writes the field directly; going through the property would send a request back.
        /// </summary>
        protected void OnSetSpottedEnemyMessageReceived(SetSpottedEnemy message, float timeSinceMessageReceived)
        {
            _spottedEnemy = message.spottedEnemy;
        }

        /// <summary>
        /// Authority side of RefreshUserData.
        /// </summary>
        protected void OnRefreshPlayerDataRequestReceived(EmptyRequest message, float timeSinceMessageReceived)
        {
            _playerDataUpToDate = false;
        }

        /// <summary>
        /// Records the chest in the static social collection before showing the drop, so the
        /// inventory updates even when no tank transform is available.
        /// </summary>
        protected void OnChestDroppedMessageReceived(ChestDropped message, float timeSinceMessageReceived)
        {
            var chest = message.chest;
            SocialUserTankUpgradeProgressCollection.OnChestDropped(chest, message.tier, message.slotIndex, message.locked);
            DropChest(chest, message.position);
        }

        /// <summary>
        /// Follows the chest pattern: inventory first, then the effect if this player's tank
        /// resolves, with onEngramCollected raised from the effect's callback.
        /// </summary>
        protected void OnEngramDroppedMessageReceived(EngramDropped message, float timeSinceMessageReceived)
        {
            var engram = message.engram;
            SocialUserTankUpgradeProgressCollection.engramInventory.OnEngramDropped(engram);

            var tankTransform = _tank.transform;
            if (tankTransform != null)
            {
                var effect = SingletonMonoBehaviour<EffectsManager>.instance.CreateEffect(
                    SingletonMonoBehaviour<EffectsManager>.instance.GetEffectId(engram.inGameDrop), message.position);
                (effect as InGameDrop).Drop(tankTransform, () => { onEngramCollected?.Invoke(engram); });
            }
        }

        protected void OnSpawnTankFailedMessageReceived(SpawnTankFailed message, float timeSinceMessageReceived)
        {
            onSpawnTankFailed?.Invoke(message.reason);
        }

        /// <summary>
        /// Passes the star total from the backend to the daily chest state.
        /// </summary>
        protected void OnStarEarnedMessageReceived(StarEarned message,
            float timeSinceMessageReceived)
        {
            SocialUserTankUpgradeProgressCollection.dailyChests.SetStars(message.stars);
        }

        /// <summary>
        /// Clamp example: -3 becomes 0 and 15 becomes maxUpgradeLevel, which is 10.
        /// </summary>
        protected void OnChangeTankUpgradeLevelRequestReceived(ChangeTankUpgradeLevelRequest message, float timeSinceMessageReceived)
        {
            _upgradeLevel = Mathf.Clamp(message.upgradeLevel, 0, maxUpgradeLevel);
        }

        /// <summary>
        /// SetTeam must come before SetBestSpectateTarget, which scans the new team's players; the
        /// broadcast goes last and carries the stored _team.
        /// </summary>
        protected void OnTeamChanged(TankPlayerTeam.TankPlayerTeamReference team)
        {
            SetTeam(team);
            SetBestSpectateTarget();
            _setTeamMessageHandler.QueueMessage().team = _team;
        }

        protected void SetTankSettings(Tank settings)
        {
            _tankSettings = settings;
            onTankSettingsChanged?.Invoke();
        }

        protected void SetTeam(TankPlayerTeam.TankPlayerTeamReference team)
        {
            _team = team;
            onTeamChanged?.Invoke();
        }

        /// <summary>
        /// Runs the final server checks at spawn time, which may be later than CheckTankSpawn
        /// because of the backend fetch. It needs settings set, no tank yet, the player still
        /// registered, and, for backend users, a tank they can use with their VIP state. It then
        /// creates the network tank for this player's owner, syncs stars to its level, stores the
        /// reference and spectates itself.
        /// </summary>
        protected void CreateTankAtPosition(Vector2 position)
        {
            var playerReference = new TankPlayerReference(this);
            if (_tankSettings == null || !_tank.isNullReference || playerReference.isNull || playerReference.tankSettings == null)
            {
                SendTankSpawnFailedMessage(SpawnTankFailedReason.None);
                return;
            }

            if (id.owner != null && !string.IsNullOrEmpty(id.owner.userId) && !upgradeProgressionCollection[_tankSettings].CanUse(playerProgress.vip))
            {
                SendTankSpawnFailedMessage(SpawnTankFailedReason.TankNotOwned);
                return;
            }

            var tank = NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer(_tankPrefab, id.owner, position) as PlayerTank;
            tank.Spawn(playerReference, GetUpgradeLevelForTankSettings(_tankSettings), GetTutorial());
            SetStars(tank.level + 1);
            SetTank(new PlayerTank.PlayerTankReference(tank));
            SetSpectateTarget(this);
        }

        /// <summary>
        /// Swaps the tank's visibility provider: the old one is removed only if the old tank still
        /// resolves, and the new one is added for any non-null reference. The reference is
        /// broadcast even when it hasn't changed.
        /// </summary>
        protected void SetTank(PlayerTank.PlayerTankReference tank)
        {
            if (!_tank.isNull)
            {
                RemoveVisibilityProvider(_tank.visibilityProvider);
                if (tank.isNullReference)
                {
                    // if we are just clearing our current tank, clear the current spectate target
                    // so we dont have to wait to respawn before the spectate target changes
                    ClearSpectateTarget();
                }
            }
            
            _tank = tank;

            if (!_tank.isNullReference)
            {
                AddVisibilityProvider(_tank.visibilityProvider);
            }
            
            _setTankMessageHandler.QueueMessage().tankReference = tank;
        }

        /// <summary>
        /// Prefers the first teammate in team order that resolves, isn't this player and has a
        /// tank; otherwise a random spawn point, passing the current target when it is a spawn
        /// point.
        /// </summary>
        protected void SetBestSpectateTarget()
        {
            var players = team.players;
            TankPlayer target = null;
            for (var i = 0; i < players.Count; i++)
            {
                var otherPlayer = GetTankPlayerForReference(players[i]);
                if (otherPlayer == this || otherPlayer == null || !otherPlayer.canBeSpectated)
                {
                    continue;
                }

                target = otherPlayer;
                break;
            }

            if (target != null)
            {
                SetSpectateTarget(target);
                return;
            }

            SetSpectateTarget(SpawnPoint.GetRandomSpawnPoint(_spectateTarget as SpawnPoint));
        }

        /// <summary>
        /// Rejects targets with a null transform or id. The tween starts now, but a coroutine
        /// queues the network message on the next frame. The message carries the normalized
        /// distance so peers replay the same camera move.
        /// </summary>
        protected void SetSpectateTarget(ISpectateTarget target)
        {
            if (target == null || target.transform == null || target.id == null)
            {
                return;
            }

            _spectateTarget = target;
            var normalizedDistance = SetViewTarget(_spectateTarget.transform);

            CoroutineHelper.StartCoroutineOnInstance(DelayedSendSpectateTargetMessage(target, normalizedDistance));

            onSpectateTargetChanged?.Invoke(_spectateTarget);
        }

        /// <summary>
        /// Snap runs after the target is set to null, so the interpolator keeps its last position;
        /// automatic selection then waits spectateTargetSelectDuration.
        /// </summary>
        protected void ClearSpectateTarget()
        {
            _spectateTarget = null;
            _spectateTargetInterpolator.Snap();
            _spectateTargetSelectTime = Time.time + spectateTargetSelectDuration;
            _clearSpectateTargetMessageHandler.QueueMessage();
            
            onSpectateTargetChanged?.Invoke(null);
        }

        /// <summary>
        /// Returns the normalized distance sent to peers. Example: a target 10 units away gives 0.5
        /// and a tween of Lerp(0.1, 2, 0.5) = 1.05 seconds; at 20 units or more, or exactly 0, it
        /// snaps and returns 0.
        /// </summary>
        protected float SetViewTarget(Transform transform)
        {
            var dist = Vector3.Distance(_spectateTargetInterpolator.position, transform.position);
            if (dist < maxSpectateSpawnRadius && dist > 0f)
            {
                var normalizedDistance = dist / maxSpectateSpawnRadius;
                _spectateTargetInterpolator.Interpolate(TweenEasing.Quadratic.EaseOut, Mathf.Lerp(0.1f, 2f, normalizedDistance));
                return normalizedDistance;
            }
            
            _spectateTargetInterpolator.Snap();
            return 0f;
        }
        
        /// <summary>
        /// Receiving-side version; the target argument isn't read, because the interpolator follows
        /// _spectateTarget.
        /// </summary>
        protected void SetViewTarget(Transform target, float normalizedDistance)
        {
            if (normalizedDistance == 0f)
            {
                _spectateTargetInterpolator.Snap();
            }
            else
            {
                _spectateTargetInterpolator.Interpolate(TweenEasing.Quadratic.EaseOut, Mathf.Lerp(0.1f, 2f, normalizedDistance));
            }
        }
        
        /// <summary>
        /// A location is valid only while spectating a target that accepts this player as a spawn
        /// point. It must also be within 20 units of that target (squared distance 400), with no
        /// collider in the layer mask within radius 2.
        /// </summary>
        protected bool IsValidSpawnLocation(Vector2 location)
        {
            if (_spectateTarget == null || _spectateTarget.transform == null || !_spectateTarget.IsValidSpawnPointForPlayer(this))
            {
                return false;
            }

            if ((location - (Vector2)_spectateTarget.transform.position).sqrMagnitude > 400f)
            {
                return false;
            }
            
            if (Physics2D.OverlapCircle(location, 2f, 4202512))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Holds the camera position. With no tween running it follows the target directly each
        /// frame; while a tween runs it blends from the start position it captured.
        /// </summary>
        private class SpectateTargetInterpolator
        {
            public Vector3 position { get; protected set; }
            
            protected Vector3 _startPosition;
            protected TweenReference _tweenReference;
            protected TankPlayer _player;
            
            public SpectateTargetInterpolator(TankPlayer player)
            {
                _player = player;
            }

            /// <summary>
            /// While a tween is active, the tween callback sets the position instead.
            /// </summary>
            public void UpdatePosition()
            {
                if (!_tweenReference.active)
                {
                    if (_player._spectateTarget != null && _player._spectateTarget.transform != null)
                    {
                        position = _player._spectateTarget.transform.position;
                    }
                }
            }

            /// <summary>
            /// Stops any tween and jumps to the target if there is one; with no target the position
            /// stays where it was.
            /// </summary>
            public void Snap()
            {
                _tweenReference.Stop(false);
                
                if (_player._spectateTarget != null && _player._spectateTarget.transform != null)
                {
                    position = _player._spectateTarget.transform.position;
                }
            }
            
            /// <summary>
            /// Requires a spectate target with a transform, which every caller assigns first. Any
            /// running tween is stopped, and the current position becomes the start.
            /// </summary>
            public void Interpolate(Func<float, float, float> easing, float duration)
            {
                _tweenReference.Stop(false);
                _startPosition = position;
                _tweenReference = SingletonMonoBehaviour<Tweening>.instance
                    .CustomAction(_player._spectateTarget.transform, duration, DoTweenPositionToTarget, 0f, easing).GetReference();
            }

            /// <summary>
            /// Lerps toward the target's current position at each step, so the tween follows a
            /// moving target, and stops itself if the target disappears.
            /// </summary>
            protected void DoTweenPositionToTarget(Transform transform, float t)
            {
                if (_player._spectateTarget == null || _player._spectateTarget.transform == null)
                {
                    _tweenReference.Stop(false);
                    return;
                }
                
                position = Vector3.LerpUnclamped(_startPosition, _player._spectateTarget.transform.position, t);
            }
        }

        /// <summary>
        /// Waits one frame, then queues the SetSpectateTarget message.
        /// </summary>
        protected IEnumerator DelayedSendSpectateTargetMessage(ISpectateTarget target, float normalizedDistance)
        {
            yield return null;
            
            var message = _setSpectateTargetMessageHandler.QueueMessage();
            message.target = target;
            message.normalizedDistance = normalizedDistance;
        }

        /// <summary>
        /// Only the authority picks a new target, and only while this player has no tank of its
        /// own.
        /// </summary>
        protected void OnViewTargetLost()
        {
            if (id.localAuthority && _tank.isNullReference)
            {
                SetBestSpectateTarget();
            }
        }

        /// <summary>
        /// After maxKillerSpectateDuration seconds the killer is forgotten, and if the camera is
        /// still on that killer it moves to the best target.
        /// </summary>
        protected IEnumerator DelayedClearKiller()
        {
            yield return new WaitForSeconds(maxKillerSpectateDuration);

            var killer = GetTankPlayerForReference(_killer);
            _killer = TankPlayerReference.nullReference;
            if (killer != null && killer == _spectateTarget)
            {
                SetBestSpectateTarget();
            }
        }

        /// <summary>
        /// Holds a list with each player at most once; adding and removing go through a private
        /// interface, so only TankPlayer can change it.
        /// </summary>
        public class SpectateTargetPlayerQueue : ISpectateTargetPlayerQueueInternal
        {
            private List<TankPlayer> _players;

            void ISpectateTargetPlayerQueueInternal.AddPlayer(TankPlayer player)
            {
                if (!_players.Contains(player))
                {
                    _players.Add(player);
                }
            }

            void ISpectateTargetPlayerQueueInternal.RemovePlayer(TankPlayer player)
            {
                _players.Remove(player);
            }

            public SpectateTargetPlayerQueue()
            {
                _players = new List<TankPlayer>();
            }
            
            public void OnSpectateTargetTransformChanged()
            {
                for (var i = 0; i < _players.Count; i++)
                {
                }
            }
        }

        private interface ISpectateTargetPlayerQueueInternal
        {
            void AddPlayer(TankPlayer player);
            void RemovePlayer(TankPlayer player);
        }

        /// <summary>
        /// Team list visibility: only connections whose player has set _viewingTeamList can see it,
        /// and unknown connections see nothing.
        /// </summary>
        private class TankPlayerTeamListVisibilityProvider : INetworkWorldConnectionVisibilityProvider
        {
            bool INetworkWorldConnectionVisibilityProvider.IsConnectionVisible(NetworkTransportConnection connection)
            {
                var player = GetTankPlayerForConnection(connection);
                if (player == null)
                {
                    return false;
                }

                return player._viewingTeamList;
            }
        }
        
        /// <summary>
        /// Gives the network world a position for each connection: its player's interpolated
        /// spectate position, or the origin for a connection without a player.
        /// </summary>
        private class TankPlayerPositionProvider : INetworkWorldPositionProvider
        {
            public Vector2 GetPositionForConnection(NetworkTransportConnection connection)
            {
                var player = GetTankPlayerForConnection(connection);
                if (player == null)
                {
                    return Vector2.zero;
                }

                return player.position;
            }
        }
    }
}

/*
 * Keeps players grouped into networked teams of at most maxTeamSize, each a visible network object
 * holding player references, a locked flag and a settings index. Changes are applied only where
 * the team has local authority and are then mirrored to peers by queued delayed messages, while
 * full state travels through SerializeNetworkState and DeserializeNetworkState.
 * OnNetworkWorldCreated must run before any team work: it builds the id dictionary, settings,
 * index provider and team list, and hooks player-removal and connection-loss events;
 * OnNetworkWorldDestroyed undoes each. TankPlayer reaches the private static team operations only
 * through the nested TankPlayerInternal base.
 */
using System.Collections.Generic;
using UnityEngine;
using Utilities.Networking;
using Game.TankPlayerTeamComponents;
using Game.TankPlayerTeamComponents.Messages;
using Utilities;
using Utilities.Extensions;

namespace Game
{
    /// <summary>
    /// Implements the provider interface by forwarding to its own visibility, so a team can be
    /// registered on other objects as a source of visibility.
    /// </summary>
    public class TankPlayerTeam : NetworkWorldConnectionVisibleObject<TankPlayerTeam>, INetworkWorldConnectionVisibilityProvider
    {
        /// <summary>
        /// Abstract base that lets TankPlayer call the private static team operations below; each
        /// method forwards unchanged, so the rules of the static methods apply.
        /// </summary>
        public abstract class TankPlayerInternal : NetworkWorldConnectionVisibleObject<TankPlayer>
        {
            protected static TankPlayerTeamReference CreateTeam(TankPlayer player)
            {
                return CreateTeamForPlayer(player);
            }
            protected static bool AddToTeam(TankPlayer player, TankPlayerTeamReference reference)
            {
                return AddTankPlayerToTeam(player, reference);
            }
            protected static bool RemoveFromTeam(TankPlayer player)
            {
                return RemoveTankPlayerFromTeam(player);
            }
            protected static TankPlayerTeamReference GetBestDefaultTeam(TankPlayer player, BackendPlatform.ServerModels.GetPlayerFriendsListResult friendsResult)
            {
                return GetBestTankPlayerDefaultTeam(player, friendsResult);
            }
            protected static void StartViewingTeam(TankPlayer player, TankPlayerTeamReference reference)
            {
                StartTankPlayerViewingTeam(player, reference);
            }
            protected static void StopViewingTeam(TankPlayer player, TankPlayerTeamReference reference)
            {
                StopTankPlayerViewingTeam(player, reference);
            }
        }
		/// <summary>
		/// Tracks two sets of connection ids: the owners of member players and extra viewer
		/// connections. A connection is visible when its id is in either set.
		/// </summary>
		protected class TankPlayerTeamConnectionVisibility : INetworkWorldConnectionVisibilityProvider
		{
			private HashSet<int> _playerConnectionIds;
			private HashSet<int> _connectionIds;

			bool INetworkWorldConnectionVisibilityProvider.IsConnectionVisible(NetworkTransportConnection connection)
			{
				return _playerConnectionIds.Contains(connection.id) || _connectionIds.Contains(connection.id);
			}

			public TankPlayerTeamConnectionVisibility()
			{
				_playerConnectionIds = new HashSet<int>();
				_connectionIds = new HashSet<int>();
			}

			/// <summary>
			/// Registers this object as a visibility provider of the player first, so the player is
			/// tied to the team's connection set even when it has no owning connection; only an
			/// owned player contributes a connection id.
			/// </summary>
			public void AddPlayer(TankPlayer player)
			{
				player.AddVisibilityProvider(this);
				
				if(player.id.owner == null)
				    return;

				int connectionId = player.id.owner.id;

				// Ids form a set, so players sharing one owning connection share one entry, and
				// RemovePlayer for any of them removes that entry.
				if(!_playerConnectionIds.Contains(connectionId))
					_playerConnectionIds.Add(connectionId);
			}

			public void RemovePlayer(TankPlayer player)
			{
				player.RemoveVisibilityProvider(this);

				if(player.id.owner == null)
				    return;

				int connectionId = player.id.owner.id;

				_playerConnectionIds.Remove(connectionId);
			}

			/// <summary>
			/// Viewer connections come from StartTankPlayerViewingTeam; a null connection, such as
			/// the owner of an unowned player, is ignored.
			/// </summary>
			public void AddConnection(NetworkTransportConnection connection)
			{
				if(connection == null)
					return;

				int connectionId = connection.id;

				if(!_connectionIds.Contains(connectionId))
					_connectionIds.Add(connectionId);
			}

			public void RemoveConnection(NetworkTransportConnection connection)
			{
				if(connection == null)
					return;

				if(_connectionIds.Contains(connection.id))
					_connectionIds.Remove(connection.id);
			}
		}

		/// <summary>
		/// Single network object mirroring the ordered list of team references held in the static
		/// _teams. Only the server creates an instance, and that instance also becomes a visibility
		/// provider for each team it lists.
		/// </summary>
		private class TankPlayerTeamList : NetworkWorldConnectionVisibleObject<TankPlayerTeamList>, INetworkWorldConnectionVisibilityProvider
		{
			public static TankPlayerTeamList serverInstance { get; protected set; }

			/// <summary>
			/// Returns early once serverInstance is set, which only happens on the server. Every
			/// peer gets a fresh _teams, and the server spawns the list object whose state and add
			/// or remove messages fill _teams on receiving peers.
			/// </summary>
			public static void CreateTeamList()
			{
				if(serverInstance != null)
					return;

				InitializeStaticVariables();

				_teams = new List<TankPlayerTeamReference>();

				if(NetworkTransportManager.instance.isServer)
				{
					serverInstance = CreateItem();
				}
			}

			/// <summary>
			/// Clearing serverInstance lets a later CreateTeamList build a fresh list object.
			/// </summary>
			public static void DestroyTeamList()
			{
				DestroyStaticVariables();

				_teams = null;

				serverInstance = null;
			}

			private NetworkWorldIdMessageHandlerDelayed<Team>		_addTeamMessage;
			private NetworkWorldIdMessageHandlerDelayed<Team>		_removeTeamMessage;

			/// <summary>
			/// Both message handlers are bound to this object's id, and the list's visibility is
			/// drawn from TankPlayer.teamListVisibilityProvider.
			/// </summary>
			public TankPlayerTeamList()
			{
				_addTeamMessage 	= new NetworkWorldIdMessageHandlerDelayed<Team>(id, OnAddTeamMessageReceived);
				_removeTeamMessage 	= new NetworkWorldIdMessageHandlerDelayed<Team>(id, OnRemoveTeamMessageReceived);

				AddVisibilityProvider(TankPlayer.teamListVisibilityProvider);
			}

			#region Implementation of INetworkWorldConnectionVisibilityProvider
			bool INetworkWorldConnectionVisibilityProvider.IsConnectionVisible(NetworkTransportConnection connection)
			{
				return IsVisibleToConnection(connection);
			}
            #endregion

			/// <summary>
			/// Server-side path reached from OnTeamAdded. It makes the list a visibility provider
			/// of the team, appends the reference locally, then queues an add message so receivers
			/// apply the same change through OnAddTeamMessageReceived.
			/// </summary>
			public void AddTeam(TankPlayerTeam team)
			{
				team.AddVisibilityProvider(this);

				TankPlayerTeamReference reference = new TankPlayerTeamReference(team);

				AddTeamToList(reference);

				Team message = _addTeamMessage.QueueMessage();
				message.team = reference;
			}

			/// <summary>
			/// Removal is by value: reference equality compares only the team id, so a freshly
			/// built reference matches the stored one.
			/// </summary>
			public void RemoveTeam(TankPlayerTeam team)
			{
				team.RemoveVisibilityProvider(this);

				TankPlayerTeamReference reference = new TankPlayerTeamReference(team);

				RemoveTeamFromList(reference);

				Team message = _removeTeamMessage.QueueMessage();
				message.team = reference;
			}

			/// <summary>
			/// Writes the count with the bit width for maxTeams, then each reference in list order;
			/// DeserializeNetworkState reads the same layout.
			/// </summary>
			protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
			{
				writer.Write(_teams.Count, BitUtilities.GetBitsForValue(maxTeams), false);

				for(int i = 0; i < _teams.Count; i++)
				    SerializeTankPlayerTeamReference(writer, _teams[i]);
			}

			/// <summary>
			/// Replaces the local list wholesale and raises onTeamsListChanged once for the whole
			/// snapshot rather than once per team.
			/// </summary>
			protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
			{
				int teamsCount = reader.ReadInt(BitUtilities.GetBitsForValue(maxTeams), false);

				_teams.Clear();

				for(int i = 0; i < teamsCount; i++)
					_teams.Add(DeserializeTankPlayerTeamReference(reader));

				if(onTeamsListChanged != null)
					onTeamsListChanged();
			}

			/// <summary>
			/// Reuses AddTeamToList so receivers raise onTeamsListChanged exactly as the server
			/// does.
			/// </summary>
			protected void OnAddTeamMessageReceived(Team message, float timeSinceMessageReceived)
			{
				AddTeamToList(message.team);
			}

			protected void OnRemoveTeamMessageReceived(Team message, float timeSinceMessageReceived)
			{
				RemoveTeamFromList(message.team);
			}

			protected void AddTeamToList(TankPlayerTeamReference team)
			{
				_teams.Add(team);

				if(onTeamsListChanged != null)
					onTeamsListChanged();
			}

			/// <summary>
			/// List.Remove drops only the first equal reference and does nothing when it is absent,
			/// yet the change event still fires.
			/// </summary>
			protected void RemoveTeamFromList(TankPlayerTeamReference team)
			{
				_teams.Remove(team);
				
				if(onTeamsListChanged != null)
					onTeamsListChanged();
			}
		}

		/// <summary>
		/// Read-only view over a team's player list. The struct holds a reference to that list, so
		/// later team changes show through, and a null list reads as empty.
		/// </summary>
		public struct TankPlayerTeamPlayersList
		{
			FiniteList<TankPlayer.TankPlayerReference>	_players;

			/// <summary>
			/// An out-of-range index or a null list yields TankPlayerReference.nullReference
			/// instead of throwing.
			/// </summary>
			public TankPlayer.TankPlayerReference this[int index]
			{
				get
				{
					if(_players == null || index < 0 || index >= _players.Count)
					    return TankPlayer.TankPlayerReference.nullReference;

					return _players[index];
				}
			}

			public int Count
			{
				get
				{
					if(_players == null)
					    return 0;

					return _players.Count;
				}
			}

			public TankPlayerTeamPlayersList(FiniteList<TankPlayer.TankPlayerReference> players)
			{
				_players = players;
			}
		}
        #region Team List Stuff
        /// <summary>
        /// Counts the references in the mirrored list, which exists on every peer after
        /// CreateTeamList, unlike teamCount, which counts local team objects.
        /// </summary>
        public static int teamsListCount
        {
            get
            {
                if(_teams == null)
                    return 0;

                return _teams.Count;
            }
        }

        /// <summary>
        /// Needs _teams to have been created by OnNetworkWorldCreated, since there is no null guard
        /// here.
        /// </summary>
        public static bool teamsListFull
        {
            get
            {
                return _teams.Count >= maxTeams;
            }
        }

		/// <summary>
		/// The index is not range-checked; valid values run from 0 to teamsListCount - 1.
		/// </summary>
		public static TankPlayerTeamReference GetTeamsListItem(int index)
		{
			return _teams[index];
		}
        #endregion

        /// <summary>
        /// Lightweight handle to a team by its network id index, resolved through _idSortedTeams on
        /// each access, with -1 marking a null reference. Properties fall back to empty values when
        /// the id does not resolve, so a reference whose team is gone reads as empty.
        /// </summary>
        public struct TankPlayerTeamReference
        {
			private const int _nullReferenceId = -1;

			private int _teamId;

			public static bool operator ==(TankPlayerTeamReference reference0, TankPlayerTeamReference reference1)
            {
				return reference0._teamId == reference1._teamId;
            }

			public static bool operator !=(TankPlayerTeamReference reference0, TankPlayerTeamReference reference1)
            {
				return reference0._teamId != reference1._teamId;
            }
			
			/// <summary>
			/// Against a null team this is true only for the -1 id, so a reference whose team has
			/// been removed compares unequal to null here; isNull covers that case.
			/// </summary>
			public static bool operator ==(TankPlayerTeamReference reference, TankPlayerTeam team)
            {
				if(team == null)
					return reference._teamId == _nullReferenceId;

                return reference._teamId == team.id.index;
            }

			public static bool operator !=(TankPlayerTeamReference reference, TankPlayerTeam team)
            {
				if(team == null)
					return reference._teamId != _nullReferenceId;

				return reference._teamId != team.id.index;
            }

            #region Serialization/Deserialization

			public static TankPlayerTeamReference nullReference
            {
                get
				{
					return new TankPlayerTeamReference(_nullReferenceId);
				}
            }

			public static void SerializeTankPlayerTeamReference(BitWriter writer, TankPlayerTeamReference reference)
            {
                NetworkWorldId.SerializeIdIndex(writer, reference._teamId);
            }

            public static TankPlayerTeamReference DeserializeTankPlayerTeamReference(BitReader reader)
            {
				return new TankPlayerTeamReference(NetworkWorldId.DeserializeIdIndex(reader));
            }
            #endregion

			/// <summary>
			/// Each of these properties looks the team up afresh, so a value read now can differ
			/// after a later add, remove or world teardown.
			/// </summary>
			public string name
			{
				get
				{
					TankPlayerTeam team = GetTankPlayerTeamForReference(this);

					if(team == null)
					    return "";

					return team.name;
				}
			}

			public Sprite icon
			{
				get
				{
					TankPlayerTeam team = GetTankPlayerTeamForReference(this);

					if(team == null)
					    return null;
					
					return team.icon;
				}
			}

			public TankPlayer.TankPlayerReference owner
            {
                get
                {
                    TankPlayerTeam team = GetTankPlayerTeamForReference(this);

                    if(team == null)
					    return TankPlayer.TankPlayerReference.nullReference;
					
					return team.owner;
                }
            }

			public int playerCount
			{
				get
				{
					TankPlayerTeam team = GetTankPlayerTeamForReference(this);

					if(team == null)
					    return 0;

					return team._players.Count;
				}
			}

            public TankPlayerTeamPlayersList players
            {
                get
                {
                    TankPlayerTeam team = GetTankPlayerTeamForReference(this);

                    if(team == null)
                        return new TankPlayerTeamPlayersList(null);

					return new TankPlayerTeamPlayersList(team._players);
                }
            }

			public bool full
			{
				get
				{
					TankPlayerTeam team = GetTankPlayerTeamForReference(this);

					if(team == null)
					    return false;

					// True once the team holds maxTeamSize players, which is 4, the same capacity
					// given to the FiniteList in Initialize.
					return team._players.Count >= maxTeamSize;
				}
			}

			public bool locked
			{
				get
				{
					TankPlayerTeam team = GetTankPlayerTeamForReference(this);

					if(team == null)
					    return false;

					return team._locked;
				}
				// Forwards to TankPlayerTeam.locked, which ignores the write unless this peer has
				// local authority over the team.
				set
				{
					TankPlayerTeam team = GetTankPlayerTeamForReference(this);

					if(team == null)
					    return;

					team.locked = value;
				}
			}

			/// <summary>
			/// Resolves the id as well, so it is true both for -1 and for ids with no registered
			/// team; isNullReference checks only for -1 and needs no lookup.
			/// </summary>
			public bool isNull
            {
                get
				{
					// Null Reference
					if(_teamId == _nullReferenceId)
	                    return true;

					return GetTankPlayerTeamForReference(this) == null;
				}
            }

			public bool isNullReference
            {
                get
				{
					return _teamId == _nullReferenceId;
				}
            }

			public int teamId
            {
                get
                {
					return _teamId;
                }
            }

			/// <summary>
			/// Captures team.id.index at construction, and a null team gives -1.
			/// </summary>
			public TankPlayerTeamReference(TankPlayerTeam team)
            {
                if(team == null)
                {
                    _teamId = _nullReferenceId;
                    return;
                }

                _teamId = team.id.index;
            }

			private TankPlayerTeamReference(int teamId)
			{
				_teamId = teamId;
			}

			#region Implementation of Object
            public override bool Equals(object obj)
            {
                TankPlayerTeamReference that = (TankPlayerTeamReference)obj;

                return that._teamId == _teamId;
            }

            /// <summary>
            /// The hash is the id itself, consistent with == comparing only ids.
            /// </summary>
            public override int GetHashCode()
            {
                return _teamId;
            }
            #endregion

			public bool ContainsPlayer(TankPlayer.TankPlayerReference player)
			{
				TankPlayerTeam team = GetTankPlayerTeamForReference(this);

				if(team == null)
				    return false;

				return team.ContainsPlayer(player);
			}

            /// <summary>
            /// Forwards to the resolved team and does nothing when the reference does not resolve.
            /// </summary>
            public void AddVisibilityProvider(INetworkWorldConnectionVisibilityProvider provider)
            {
                TankPlayerTeam team = GetTankPlayerTeamForReference(this);

                if(team == null)
                    return;

                team.AddVisibilityProvider(provider);
            }

            public void RemoveVisibilityProvider(INetworkWorldConnectionVisibilityProvider provider)
            {
                TankPlayerTeam team = GetTankPlayerTeamForReference(this);

                if(team == null)
                    return;

                team.RemoveVisibilityProvider(provider);
            }
        }

		#region Static Members
        /// <summary>
        /// Resources folder whose TankPlayerTeamSettings assets are loaded in OnNetworkWorldCreated
        /// and indexed by _teamId.
        /// </summary>
        public const string settingsPath = "TeamSettings";

		/// <summary>
		/// Caps concurrent teams. It sizes the id provider, the creation check and the bit widths
		/// of serialized team indices and list counts.
		/// </summary>
		public const int maxTeams = 64;
		/// <summary>
		/// Players per team; sizes each FiniteList and the bit width of the serialized player
		/// count.
		/// </summary>
		public const int maxTeamSize = 4;

        /// <summary>
        /// Components run from 0 to 1: 180 / 255 gives about 0.706 green alongside full blue and
        /// full alpha.
        /// </summary>
        public static readonly Color teammateColor = new Color(0.0f, 180.0f / 255.0f, 1.0f, 1.0f);
        /// <summary>
        /// 255 / 255 is full red and 30 / 255 about 0.118 green, with no blue.
        /// </summary>
        public static readonly Color enemyColor = new Color(255.0f / 255.0f, 30.0f / 255.0f, 0.0f, 1.0f);
        
		public static System.Action<TankPlayerTeam> onTeamAdded;
		public static System.Action<TankPlayerTeam> onTeamRemoved;
		/// <summary>
		/// Maps each network id index to its team. Every reference is resolved through it;
		/// OnTeamAdded fills it and OnTeamRemoved empties it.
		/// </summary>
		private static Dictionary<int, TankPlayerTeam> _idSortedTeams;
		/// <summary>
		/// Counts the local team objects in the inherited _items, and is 0 before the world is
		/// created.
		/// </summary>
		public static int teamCount
		{
			get
			{
				if(_items == null)
				    return 0;
				
				return _items.Count;
			}
		}

		/// <summary>
		/// Indexed by _teamId; a team whose index has no entry gets null settings.
		/// </summary>
		private static TankPlayerTeamSettings[]	_settings;
		/// <summary>
		/// Built with maxTeams; hands each new team its _teamId, which ReleaseIndex takes back when
		/// the team empties.
		/// </summary>
		private static UniqueIndexProvider 		_teamIdProvider;

		/// <summary>
		/// Every field is set before the handlers are attached, so OnTankPlayerRemoved and
		/// OnConnectionDestroyedServer never run against uninitialised state.
		/// </summary>
		public static void OnNetworkWorldCreated()
		{
			InitializeStaticVariables();

			_idSortedTeams = new Dictionary<int, TankPlayerTeam>();
			_settings = Resources.LoadAll<TankPlayerTeamSettings>(settingsPath);

            _teamIdProvider = new UniqueIndexProvider(maxTeams);

			TankPlayerTeamList.CreateTeamList();

			TankPlayer.onPlayerRemoved
				+= OnTankPlayerRemoved;
			NetworkTransportManager.onConnectionDestroyedServer
				+= OnConnectionDestroyedServer;
		}

		/// <summary>
		/// Nulls the static state before detaching the handlers. GetTankPlayerTeamForReference
		/// checks _idSortedTeams for null, so lookups during teardown return null.
		/// </summary>
		public static void OnNetworkWorldDestroyed()
		{
			DestroyStaticVariables();

			_idSortedTeams = null;
			_settings = null;
			_teamIdProvider = null;
			
			TankPlayerTeamList.DestroyTeamList();

			TankPlayer.onPlayerRemoved
				-= OnTankPlayerRemoved;
			NetworkTransportManager.onConnectionDestroyedServer
				-= OnConnectionDestroyedServer;
		}

		/// <summary>
		/// Static forwarders, so code outside the struct can encode and decode references through
		/// TankPlayerTeam.
		/// </summary>
		public static void SerializeTankPlayerTeamReference(BitWriter writer, TankPlayerTeamReference reference)
		{
			TankPlayerTeamReference.SerializeTankPlayerTeamReference(writer, reference);
		}

		public static TankPlayerTeamReference DeserializeTankPlayerTeamReference(BitReader reader)
		{
			return TankPlayerTeamReference.DeserializeTankPlayerTeamReference(reader);
		}

		/// <summary>
		/// Index into the local team objects, valid from 0 to teamCount - 1 and not range-checked.
		/// </summary>
		public static TankPlayerTeam GetTeam(int index)
		{
			return _items[index];
		}

		/// <summary>
		/// Returns the null reference when either the mirrored list or the local store already
		/// holds maxTeams teams. Otherwise it builds the team with the player as its first member,
		/// hands it to CreateItem, then records it through OnTeamAdded.
		/// </summary>
		private static TankPlayerTeamReference CreateTeamForPlayer(TankPlayer player)
		{
			if(_teams.Count >= maxTeams || _items.Count >= maxTeams)
			    return TankPlayerTeamReference.nullReference;

			TankPlayerTeam newTeam = new TankPlayerTeam(player);

            CreateItem(newTeam, null);

			OnTeamAdded(newTeam);

			return new TankPlayerTeamReference(newTeam);
		}

		/// <summary>
		/// A reference that resolves to no team returns true without adding anything. Otherwise the
		/// team's AddPlayer decides, returning false when the team is full or locked, when this
		/// peer lacks authority, or when the player is already a member.
		/// </summary>
		private static bool AddTankPlayerToTeam(TankPlayer player, TankPlayerTeamReference reference)
		{
			TankPlayerTeam team = GetTankPlayerTeamForReference(reference);

			if(team == null)
				return true;

			return team.AddPlayer(player);
		}

		/// <summary>
		/// Works from the player's current team; a player with no resolvable team counts as
		/// removed.
		/// </summary>
		private static bool RemoveTankPlayerFromTeam(TankPlayer player)
		{
			TankPlayerTeam team = GetTankPlayerTeamForReference(player.team);

			if(team == null)
				return true;

			return team.RemovePlayer(player);
		}

		/// <summary>
		/// Picks the open team, neither full nor locked, holding most of the player's confirmed
		/// friends, and breaks ties in favour of fewer players. Example: A has 1 friend and 3
		/// players, B has 0 friends and 1 player, so A wins since 1 &gt; 0. With 0 friends each, B
		/// wins since 1 &lt; 3. If no team qualifies, bestTeam stays null and a null reference is
		/// returned.
		/// </summary>
		private static TankPlayerTeamReference GetBestTankPlayerDefaultTeam(TankPlayer player, BackendPlatform.ServerModels.GetPlayerFriendsListResult friendsResult)
		{
			// Only One Team Exists, Return Null Reference
			if(_items.Count <= 1)
			    return TankPlayerTeamReference.nullReference;

			// Build A Hash Of All The Player's Confirmed Friends
			HashSet<string> friendIds = new HashSet<string>();

			// A missing, errored or friendless result leaves the set empty, so the choice falls to
			// the emptiest open team.
			if(friendsResult != null && friendsResult.friends != null && !friendsResult.error)
			{
				for(int i = 0; i < friendsResult.friends.Count; i++)
				{
					if(friendsResult.friends[i].tags == null)
					{
						continue;
					}

					// Only friends carrying the literal confirmed tag count.
					if(!friendsResult.friends[i].tags.Contains("confirmed"))
					    continue;
					
					friendIds.Add(friendsResult.friends[i].playerId);
				}
			}

			// Find The Team With The Most Friends But Not Full And Not Locked
			int friendCount = 0;
			// Starting at maxTeamSize lets any open team win a zero-friend tie, since an open team
			// has fewer players than that.
			int teamPlayerCount = maxTeamSize;

			TankPlayerTeam bestTeam = null;

			for(int i = 0; i < _items.Count; i++)
			{
				if(_items[i] == null)
				    continue;

				if(_items[i]._players.Count == maxTeamSize || _items[i]._locked)
				    continue;

				int teamFriendCount = _items[i].GetFriendsCount(friendIds);

				if(teamFriendCount > friendCount)
				{
					friendCount = teamFriendCount;
					teamPlayerCount = _items[i].players;

					bestTeam = _items[i];
				}
				else if(teamFriendCount == friendCount)
				{
					// The strict less-than keeps the earlier team in _items order when player
					// counts also tie.
					if(_items[i].players < teamPlayerCount)
					{
						teamPlayerCount = _items[i].players;

						bestTeam = _items[i];
					}
				}
			}

			return new TankPlayerTeamReference(bestTeam);
		}

        /// <summary>
        /// Adds the player's owning connection as a viewer of the team; an unowned player passes
        /// null, which AddConnection ignores.
        /// </summary>
        private static void StartTankPlayerViewingTeam(TankPlayer player, TankPlayerTeamReference reference)
        {
            TankPlayerTeam team = GetTankPlayerTeamForReference(reference);

            if(team == null)
                return;

			team.AddConnectionListener(player.id.owner);
        }

        private static void StopTankPlayerViewingTeam(TankPlayer player, TankPlayerTeamReference reference)
        {
            TankPlayerTeam team = GetTankPlayerTeamForReference(reference);

            if(team == null)
                return;

			team.RemoveConnectionListener(player.id.owner);
        }

		/// <summary>
		/// Shared by the authority path in CreateTeamForPlayer and the replica path in
		/// DeserializeNetworkState, so both register the team in _idSortedTeams. Dictionary.Add
		/// throws if the index is already present, so each team must pass through here once. Only
		/// the server also updates the team list.
		/// </summary>
		private static void OnTeamAdded(TankPlayerTeam team)
		{
			_idSortedTeams.Add(team.id.index, team);

			if(TankPlayerTeamList.serverInstance != null)
			    TankPlayerTeamList.serverInstance.AddTeam(team);

			if(onTeamAdded != null)
				onTeamAdded(team);
		}

		/// <summary>
		/// Counterpart called from RemovePlayer when a team empties and from
		/// DeserializeNetworkRemovalData on replicas.
		/// </summary>
		private static void OnTeamRemoved(TankPlayerTeam team)
		{
			_idSortedTeams.Remove(team.id.index);

			if(TankPlayerTeamList.serverInstance != null)
			    TankPlayerTeamList.serverInstance.RemoveTeam(team);

			if(onTeamRemoved != null)
				onTeamRemoved(team);
		}

		private static TankPlayerTeam GetTankPlayerTeamForReference(TankPlayerTeamReference reference)
		{
			// Check If Reference Is Null
			if(reference.isNullReference)
			    return null;

			// Check Id Sorted Hash Not Null In Case We Are Getting A Reference Immediately After LoadLevel WorldDestroyed
			if(_idSortedTeams == null)
			    return null;

			// Return Team
			TankPlayerTeam team;
			if(!_idSortedTeams.TryGetValue(reference.teamId, out team))
			    return null;
			
			return team;
		}

		/// <summary>
		/// Server-only cleanup that takes a departing player out of its team, which can destroy the
		/// team if it empties.
		/// </summary>
		private static void OnTankPlayerRemoved(TankPlayer player)
		{
			if(!NetworkTransportManager.instance.isServer)
			    return;

			RemoveTankPlayerFromTeam(player);
		}

		/// <summary>
		/// Drops a lost connection from every team's viewer set; member connection ids are cleared
		/// when the player is removed instead.
		/// </summary>
		private static void OnConnectionDestroyedServer(NetworkTransportConnection connection, string error)
        {
            if(!NetworkTransportManager.instance.isServer)
			    return;

			for(int i = 0; i < _items.Count; i++)
			    _items[i].RemoveConnectionListener(connection);
        }
		#endregion

		#region Instance Variables
		/// <summary>
		/// A null or empty _name falls back to the settings' teamName; with no settings, _name is
		/// returned as is.
		/// </summary>
		public string name
		{
			get
			{
				if(string.IsNullOrEmpty(_name))
				{
					TankPlayerTeamSettings teamSettings = settings;

					if(teamSettings != null)
					    return teamSettings.teamName;
				}

				return _name;
			}
		}

		public Sprite icon
		{
			get
			{
				TankPlayerTeamSettings teamSettings = settings;

				if(teamSettings != null)
				    return teamSettings.icon;

				return null;
			}
		}

		/// <summary>
		/// Null when settings are not loaded or _teamId lies past the loaded assets, so callers
		/// must handle a missing entry.
		/// </summary>
		public TankPlayerTeamSettings settings
		{
			get
			{
				if(_settings == null || _teamId >= _settings.Length)
				    return null;

				return _settings[_teamId];
			}
		}
		#endregion

		#region Instance Properties
		/// <summary>
		/// The owner is whoever sits at index 0, so ownership follows list order rather than a
		/// stored field.
		/// </summary>
		public TankPlayer.TankPlayerReference owner
		{
			get
			{
				if(_players.Count == 0)
				    return TankPlayer.TankPlayerReference.nullReference;

				return _players[0];
			}
		}

		public int players
		{
			get
			{
				return _players.Count;
			}
		}

		public bool locked
		{
			get
			{
				return _locked;
			}
			// Only the authoritative peer may change the flag. A real change queues a Locked
			// message that sets _locked on receivers through OnLockedMessageReceived, and writing
			// the current value sends nothing.
			set
			{
				if(!id.localAuthority)
					return;

				if(_locked != value)
				{
					_locked = value;

					Locked lockedMessage = _lockedMessageHandler.QueueMessage();
					lockedMessage.locked = _locked;
				}
			}
		}

		/// <summary>
		/// Filled here only from network state; otherwise name falls back to settings.
		/// </summary>
		protected string				_name;
		/// <summary>
		/// Settings index from _teamIdProvider. It is distinct from id.index, which keys
		/// _idSortedTeams and references.
		/// </summary>
		protected int					_teamId;

        protected bool                  _locked;

		/// <summary>
		/// Members in join order with capacity maxTeamSize; index 0 is the owner.
		/// </summary>
		protected FiniteList<TankPlayer.TankPlayerReference>									_players;
		
		#region Instance Methods
		/// <summary>
		/// Holds member and viewer connection ids, and is registered as a visibility provider of
		/// the team in Initialize.
		/// </summary>
		protected TankPlayerTeamConnectionVisibility											_connectionVisibility;
		protected NetworkWorldIdMessageHandlerDelayed<Player>									_addPlayerMessageHandler;
		protected NetworkWorldIdMessageHandlerDelayed<Player>									_removePlayerMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<Locked>                                   _lockedMessageHandler;
		/// <summary>
		/// Sets up storage and handlers but leaves _teamId at 0 and the list empty until
		/// DeserializeNetworkState fills them.
		/// </summary>
		public TankPlayerTeam()
		{
			Initialize();
		}

		/// <summary>
		/// Authority constructor: takes the next free index and adds the founding player through
		/// AddPlayerToList. That call skips AddPlayer's full, locked and authority checks and
		/// queues no add message.
		/// </summary>
		public TankPlayerTeam(TankPlayer player)
		{
			Initialize();

			_teamId = _teamIdProvider.GetNextIndex();

			AddPlayerToList(player);
		}

		bool INetworkWorldConnectionVisibilityProvider.IsConnectionVisible(NetworkTransportConnection connection)
        {
            return IsVisibleToConnection(connection);
        }

        public TankPlayer.TankPlayerReference GetPlayer(int index)
		{
			if(index < 0 || index >= _players.Count)
			    return TankPlayer.TankPlayerReference.nullReference;

			return _players[index];
		}

		public bool ContainsPlayer(TankPlayer.TankPlayerReference player)
		{
			for(int i = 0; i < _players.Count; i++)
			{
				if(_players[i] == player)
				    return true;
			}

			return false;
		}

		/// <summary>
		/// Counts members whose userId is in the set, and members with no userId never count.
		/// Example: members a, b and one with an empty id, against the set {b, c}, give 1.
		/// </summary>
		public int GetFriendsCount(HashSet<string> friendIds)
		{
			int friendCount = 0;

			for(int i = 0; i < _players.Count; i++)
			{
				if(string.IsNullOrEmpty(_players[i].userId))
				    continue;

				if(friendIds.Contains(_players[i].userId))
				{
					friendCount++;
				}
			}

			return friendCount;
		}

		/// <summary>
		/// Same count against the local user's friends indexer, where a non-null entry marks a
		/// friend.
		/// </summary>
		public int GetFriendsCount(Social.SocialUserLocal user)
		{
			int friendCount = 0;

			for(int i = 0; i < _players.Count; i++)
			{
				if(string.IsNullOrEmpty(_players[i].userId))
				    continue;

				if(user.friends[_players[i].userId] != null)
				    friendCount++;
			}

			return friendCount;
		}
		#endregion
		#endregion

		#region NetworkWorldObject Methods
		/// <summary>
		/// Field order must match DeserializeNetworkState: name, team index, player count and
		/// players, then locked. The name goes through NetworkWorldStringRegistry keyed by the
		/// connection and id index.
		/// </summary>
		protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
		{
			NetworkWorldStringRegistry.WriteString(writer, connection, id.index, _name);

			writer.Write(_teamId, BitUtilities.GetBitsForValue(maxTeams), false);

			writer.Write(_players.Count, BitUtilities.GetBitsForValue(maxTeamSize), false);
			for(int i = 0; i < _players.Count; i++)
			{
				TankPlayer.SerializeTankPlayerReference(writer, _players[i]);
			}

			writer.Write(_locked);
		}

		/// <summary>
		/// Rebuilds the replica from a snapshot, then registers it through OnTeamAdded, whose
		/// Dictionary.Add requires this to run once per team.
		/// </summary>
		protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
		{
			_name = NetworkWorldStringRegistry.ReadString(reader, id.index);
			
			_teamId = reader.ReadInt(BitUtilities.GetBitsForValue(maxTeams), false);

			int players = reader.ReadInt(BitUtilities.GetBitsForValue(maxTeamSize), false);

			// Clearing first makes the snapshot replace any players added by earlier messages
			// rather than merge with them.
			_players.Clear();
			for(int i = 0; i < players; i++)
			{
				_players.Add(TankPlayer.DeserializeTankPlayerReference(reader));
			}

			_locked = reader.ReadBool();

			OnTeamAdded(this);
		}

		/// <summary>
		/// Base removal handling runs first, then the replica is dropped from _idSortedTeams and
		/// from the team list.
		/// </summary>
		protected override void DeserializeNetworkRemovalData(BitReader reader, float messageDelay)
		{
			base.DeserializeNetworkRemovalData(reader, messageDelay);

			OnTeamRemoved(this);
		}
		#endregion

		#region Instance Methods
		/// <summary>
		/// Rejects null, full, locked, duplicate or non-authoritative adds. On success the player
		/// is recorded and detached from any previous team, and an add message is queued for
		/// replicas. onPlayerAdded then fires locally, as OnAddPlayerMessageReceived does on
		/// receivers.
		/// </summary>
		protected bool AddPlayer(TankPlayer player)
		{
			if(player == null || _players.Full || _locked || !id.localAuthority)
			    return false;

			TankPlayer.TankPlayerReference newPlayer = new TankPlayer.TankPlayerReference(player);

			if(_players.IndexOf(newPlayer) >= 0)
			{
				Debug.Log("Player Already In Team!");
				return false;
			}

			AddPlayerToList(player);

			Player message = _addPlayerMessageHandler.QueueMessage();
			message.player = newPlayer;

			if(onPlayerAdded != null)
				onPlayerAdded(newPlayer);
			
			return true;
		}

		/// <summary>
		/// Returns true for any authoritative call with a player, even one that was not a member.
		/// Removal undoes AddPlayerToList's event hooks and visibility links and queues a remove
		/// message. When the last player leaves, it also releases _teamId, unregisters the team and
		/// destroys its network object.
		/// </summary>
		protected bool RemovePlayer(TankPlayer player)
		{
			if(player == null || !id.localAuthority)
			    return false;

			TankPlayer.TankPlayerReference targetPlayer = new TankPlayer.TankPlayerReference(player);
			int index = _players.IndexOf(targetPlayer);

			if(index >= 0)
			{
				player.onDestroyedPlayerTank	-= OnPlayerDestroyedTank;
				player.onTankDestroyedByPlayer	-= OnPlayerTankDestroyed;

				RemoveVisibilityProvider(player);

				_connectionVisibility.RemovePlayer(player);

				_players.RemoveAt(index);

				Player message = _removePlayerMessageHandler.QueueMessage();
				message.player = targetPlayer;

				if(onPlayerRemoved != null)
					onPlayerRemoved(targetPlayer);

				if(_players.Count == 0)
				{
					_teamIdProvider.ReleaseIndex(_teamId);

					OnTeamRemoved(this);

					DestroyItem(this);
				}
			}

			return true;
		}

		/// <summary>
		/// Subscribes to the player's tank events, links visibility both ways, then appends the
		/// player. If player.team still names another team, that team's RemovePlayer takes the
		/// player out, which can destroy that team if it empties.
		/// </summary>
		protected void AddPlayerToList(TankPlayer player)
		{
			player.onDestroyedPlayerTank	    += OnPlayerDestroyedTank;
			player.onTankDestroyedByPlayer	    += OnPlayerTankDestroyed;

			// The team registers the player as its visibility provider, while
			// _connectionVisibility registers itself on the player, so each side's visibility
			// draws on the other.
			AddVisibilityProvider(player);

			_connectionVisibility.AddPlayer(player);

			_players.Add(new TankPlayer.TankPlayerReference(player));

			if(player.team != this)
			{
				TankPlayerTeam playerTeam = GetTankPlayerTeamForReference(player.team);

				if(playerTeam != null)
				{
					playerTeam.RemovePlayer(player);
				}
			}
		}

		protected void AddConnectionListener(NetworkTransportConnection connection)
        {
            _connectionVisibility.AddConnection(connection);
        }

		protected void RemoveConnectionListener(NetworkTransportConnection connection)
        {
            _connectionVisibility.RemoveConnection(connection);
        }

		/// <summary>
		/// Shared by both constructors. The list capacity is maxTeamSize, and the handlers bind to
		/// id as it is at construction.
		/// </summary>
		protected void Initialize()
		{
			_players = new FiniteList<TankPlayer.TankPlayerReference>(maxTeamSize);

			_connectionVisibility = new TankPlayerTeamConnectionVisibility();

			_addPlayerMessageHandler 	= new NetworkWorldIdMessageHandlerDelayed<Player>(id, OnAddPlayerMessageReceived);
			_removePlayerMessageHandler = new NetworkWorldIdMessageHandlerDelayed<Player>(id, OnRemovePlayerMessageReceived);
			_lockedMessageHandler 		= new NetworkWorldIdMessageHandlerDelayed<Locked>(id, OnLockedMessageReceived);


			AddVisibilityProvider(_connectionVisibility);
		}

		/// <summary>
		/// Replica side of AddPlayer; no duplicate or capacity checks are made here, since the
		/// authority made them before sending.
		/// </summary>
		protected void OnAddPlayerMessageReceived(Player message, float timeSinceMessageReceived)
		{
			_players.Add(message.player);

			if(onPlayerAdded != null)
			    onPlayerAdded(message.player);
		}

		/// <summary>
		/// Replicas never destroy the team here, even when it empties; removal arrives through
		/// DeserializeNetworkRemovalData.
		/// </summary>
		protected void OnRemovePlayerMessageReceived(Player message, float timeSinceMessageReceived)
		{
			_players.Remove(message.player);

			if(onPlayerRemoved != null)
			    onPlayerRemoved(message.player);
		}

		protected void OnLockedMessageReceived(Locked message, float timeSinceMessageReceived)
		{
			_locked = message.locked;
		}

		/// <summary>
		/// Relays a member's tank events as parameterless team events and drops the info. The
		/// subscriptions are made in AddPlayerToList and removed in RemovePlayer.
		/// </summary>
		protected void OnPlayerDestroyedTank(DestroyedPlayerTankInfo info)
        {
            if(onPlayerDestroyedTank != null)
                onPlayerDestroyedTank();
        }

		protected void OnPlayerTankDestroyed(DestroyedPlayerTankInfo info)
        {
            if(onPlayerTankDestroyed != null)
                onPlayerTankDestroyed();
        }

        public System.Action<TankPlayer.TankPlayerReference>		onPlayerAdded;
		public System.Action<TankPlayer.TankPlayerReference>		onPlayerRemoved;
        
        public System.Action                                       onPlayerDestroyedTank;
		public System.Action                                       onPlayerTankDestroyed;
		#endregion

		#region TankPlayerList Code
        /// <summary>
        /// Raised on each list add, each remove and each full reload, on every peer that applies
        /// the change.
        /// </summary>
        public static System.Action                                     onTeamsListChanged;

        /// <summary>
        /// Ordered team references mirrored by TankPlayerTeamList; CreateTeamList creates it and
        /// DestroyTeamList nulls it.
        /// </summary>
        protected static List<TankPlayerTeamReference>    _teams;
		#endregion
	}
}

/*
 * Ranks individual players. On the authority, it creates one data object per player, keyed by the
 * player's id index, registers it as a participant and re-sorts it whenever its score changes. On
 * other peers, it only mirrors replicated data objects into the same dictionary and into the
 * top-rank slots. Start subscribes to one of these two event sets, and OnDestroy removes that same
 * set.
 */
namespace Game.LeaderboardComponents
{
	using System.Collections.Generic;
	using UnityEngine;
	using TankPlayerComponents;

	public abstract class PlayerLeaderboard<T> : Leaderboard where T : LeaderboardPlayerData<T>, new()
	{
		/// <summary>
		/// Keyed by player id index on the authority and by data.index on clients. Client removals
		/// leave the key in place with a null value.
		/// </summary>
		protected Dictionary<int, T> _leaderboardPlayerData;

		protected bool _localAuthority;

		protected override void Awake()
		{
			base.Awake();

			_leaderboardPlayerData = new Dictionary<int, T>();
		}
		protected virtual void Start()
		{
			// Cached so OnDestroy takes the same branch that Start took.
			_localAuthority = localAuthority;
			if (_localAuthority)
			{
				TankPlayer.onPlayerAdded += OnPlayerAdded;
				TankPlayer.onPlayerRemoved += OnPlayerRemoved;
				LeaderboardParticipantData<T>.onParticipantScoreChangedServer += OnLeaderboardPlayerDataScoreChangedServer;

				// Players already present are fed through the same handler as players added later.
				for (int i = 0; i < TankPlayer.playerCount; i++)
				{
					OnPlayerAdded(TankPlayer.GetPlayer(i));
				}
			}
			else
			{
				LeaderboardParticipantData<T>.onParticipantDataCreatedClient += OnLeaderboardPlayerDataCreatedClient;
				LeaderboardParticipantData<T>.onParticipantDataDestroyedClient += OnLeaderboardPlayerDataDestroyedClient;
				LeaderboardParticipantData<T>.onParticipantRankUpdatedClient += OnLeaderboardPlayerDataRankUpdatedClient;
			}
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_localAuthority)
			{
				TankPlayer.onPlayerAdded -= OnPlayerAdded;
				TankPlayer.onPlayerRemoved -= OnPlayerRemoved;
				LeaderboardParticipantData<T>.onParticipantScoreChangedServer -= OnLeaderboardPlayerDataScoreChangedServer;
			}
			else
			{
				LeaderboardParticipantData<T>.onParticipantDataCreatedClient -= OnLeaderboardPlayerDataCreatedClient;
				LeaderboardParticipantData<T>.onParticipantDataDestroyedClient -= OnLeaderboardPlayerDataDestroyedClient;
				LeaderboardParticipantData<T>.onParticipantRankUpdatedClient -= OnLeaderboardPlayerDataRankUpdatedClient;
			}
		}

		public override ILeaderboardParticipant GetParticipantForPlayer(TankPlayer player)
		{
			T participant;
			if (_leaderboardPlayerData.TryGetValue(player.id.index, out participant))
			{
				// The cast yields null for a key whose value was cleared on a client.
				return participant as ILeaderboardParticipant;
			}
			return null;
		}
		public override ILeaderboardParticipant GetParticipantForPlayer(TankPlayer.TankPlayerReference player)
		{
			T participant;
			if (_leaderboardPlayerData.TryGetValue(player.playerId, out participant))
			{
				return participant as ILeaderboardParticipant;
			}
			return null;
		}

		protected void OnPlayerAdded(TankPlayer player)
		{
			// Players without an id are ignored, so no key exists for them.
			if (player == null ||
				player.id == null)
			{
				return;
			}

			var data = LeaderboardPlayerData<T>.CreatePlayerData(player);
			// Dictionary.Add throws if this id index is already present, so each player must be
			// added only once.
			_leaderboardPlayerData.Add(player.id.index, data);

			player.AddVisibilityProvider(data.rankVisiblityProvider);

			AddLeaderboardParticipant(data as ILeaderboardParticipant);
		}
		protected void OnPlayerRemoved(TankPlayer player)
		{
			if (player == null ||
				player.id == null)
			{
				return;
			}

			T data;
			if (!_leaderboardPlayerData.TryGetValue(player.id.index, out data) ||
				data == null)
			{
				Debug.Log("Couldn't find leaderboard data for player: " + player.name + ": " + player.id.index);
				return;
			}

			// Teardown runs in reverse order of OnPlayerAdded. The data object is still passed to
			// RemoveLeaderboardParticipant, which finds it by reference.
			player.RemoveVisibilityProvider(data.rankVisiblityProvider);

			LeaderboardPlayerData<T>.DestroyPlayerData(data, player);
			_leaderboardPlayerData.Remove(player.id.index);

			RemoveLeaderboardParticipant(data as ILeaderboardParticipant);
		}

		protected void OnLeaderboardPlayerDataScoreChangedServer(T data)
		{
			// Re-sorts this entry; its rank follows on the next server LateUpdate.
			UpdateLeaderboardParticipantRank(data as ILeaderboardParticipant);
		}

		protected void OnLeaderboardPlayerDataCreatedClient(T data)
		{
			_leaderboardPlayerData[data.index] = data;
			OnParticipantDataCreatedClient(data as ILeaderboardParticipant);
		}
		protected void OnLeaderboardPlayerDataDestroyedClient(T data)
		{
			// The key is kept with a null value instead of being removed.
			_leaderboardPlayerData[data.index] = null;
			OnParticipantDataDestroyedClient(data as ILeaderboardParticipant);
		}
		protected void OnLeaderboardPlayerDataRankUpdatedClient(T data, int oldRank)
		{
			OnParticipantRankUpdatedClient(data as ILeaderboardParticipant, oldRank);
		}
	}
}

/*
 * Ranks teams the same way PlayerLeaderboard ranks players. The authority creates one data object
 * per team, keyed by team.id.index, and keeps it sorted as scores change. Other peers mirror
 * replicated team data into the dictionary and into the top-rank slots.
 */
namespace Game.LeaderboardComponents
{
	using System.Collections.Generic;
	using UnityEngine;
	using TankPlayerComponents;
	using TankPlayerTeamComponents;

	public abstract class TeamLeaderboard<T> : Leaderboard where T : LeaderboardTeamData<T>, new()
	{
		protected Dictionary<int, T> _leaderboardTeamData;

		protected bool _localAuthority;

		protected override void Awake()
		{
			base.Awake();

			_leaderboardTeamData = new Dictionary<int, T>();
		}
		protected virtual void Start()
		{
			// Cached so OnDestroy takes the same branch that Start took.
			_localAuthority = localAuthority;
			if (_localAuthority)
			{
				TankPlayerTeam.onTeamAdded += OnTeamAdded;
				TankPlayerTeam.onTeamRemoved += OnTeamRemoved;
				LeaderboardParticipantData<T>.onParticipantScoreChangedServer += OnLeaderboardTeamDataScoreChangedServer;

				// Teams already present are fed through the same handler as teams added later.
				for (int i = 0; i < TankPlayerTeam.teamCount; i++)
				{
					OnTeamAdded(TankPlayerTeam.GetTeam(i));
				}
			}
			else
			{
				LeaderboardParticipantData<T>.onParticipantDataCreatedClient += OnLeaderboardTeamDataCreatedClient;
				LeaderboardParticipantData<T>.onParticipantDataDestroyedClient += OnLeaderboardTeamDataDestroyedClient;
				LeaderboardParticipantData<T>.onParticipantRankUpdatedClient += OnLeaderboardTeamDataRankUpdatedClient;
			}
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_localAuthority)
			{
				TankPlayerTeam.onTeamAdded -= OnTeamAdded;
				TankPlayerTeam.onTeamRemoved -= OnTeamRemoved;
				LeaderboardParticipantData<T>.onParticipantScoreChangedServer -= OnLeaderboardTeamDataScoreChangedServer;
			}
			else
			{
				LeaderboardParticipantData<T>.onParticipantDataCreatedClient -= OnLeaderboardTeamDataCreatedClient;
				LeaderboardParticipantData<T>.onParticipantDataDestroyedClient -= OnLeaderboardTeamDataDestroyedClient;
				LeaderboardParticipantData<T>.onParticipantRankUpdatedClient -= OnLeaderboardTeamDataRankUpdatedClient;
			}
		}

		public override ILeaderboardParticipant GetParticipantForPlayer(TankPlayer player)
		{
			T participant;
			// Looks up by team id, so every player on the same team gets the same participant.
			if (_leaderboardTeamData.TryGetValue(player.team.teamId, out participant))
			{
				return participant as ILeaderboardParticipant;
			}
			return null;
		}
		public override ILeaderboardParticipant GetParticipantForPlayer(TankPlayer.TankPlayerReference player)
		{
			T participant;
			if (_leaderboardTeamData.TryGetValue(player.team.teamId, out participant))
			{
				return participant as ILeaderboardParticipant;
			}
			return null;
		}

		protected void OnTeamAdded(TankPlayerTeam team)
		{
			var data = LeaderboardTeamData<T>.CreateTeamData(team);
			// Assigning by indexer replaces any data already stored for this index instead of
			// throwing.
			_leaderboardTeamData[team.id.index] = data;

			// The data's rank visibility provider is attached to the team, and OnTeamRemoved
			// detaches it before destroying the data.
			team.AddVisibilityProvider(data.rankVisiblityProvider);

			AddLeaderboardParticipant(data as ILeaderboardParticipant);
		}
		protected void OnTeamRemoved(TankPlayerTeam team)
		{
			T data;
			// A missing key or a null value means the team was never added or was already removed.
			if (!_leaderboardTeamData.TryGetValue(team.id.index, out data) || data == null)
			{
				//Already removed.
				return;
			}

			team.RemoveVisibilityProvider(data.rankVisiblityProvider);

			LeaderboardTeamData<T>.DestroyTeamData(data, team);
			// The key stays with a null value.
			_leaderboardTeamData[team.id.index] = null;

			// Removal from the ranked list comes last and finds the entry by reference.
			RemoveLeaderboardParticipant(data as ILeaderboardParticipant);
		}

		protected void OnLeaderboardTeamDataScoreChangedServer(T data)
		{
			// Re-sorts this team; its rank is written on the next server LateUpdate.
			UpdateLeaderboardParticipantRank(data as ILeaderboardParticipant);
		}

		protected void OnLeaderboardTeamDataCreatedClient(T data)
		{
			// Client side keys by data.index, which is the replicated team id.
			_leaderboardTeamData[data.index] = data;
			OnParticipantDataCreatedClient(data as ILeaderboardParticipant);
		}
		protected void OnLeaderboardTeamDataDestroyedClient(T data)
		{
			_leaderboardTeamData[data.index] = null;
			OnParticipantDataDestroyedClient(data as ILeaderboardParticipant);
		}
		protected void OnLeaderboardTeamDataRankUpdatedClient(T data, int oldRank)
		{
			OnParticipantRankUpdatedClient(data as ILeaderboardParticipant, oldRank);
		}
	}
}

/*
 * Holds leaderboard participant data for a team. It keeps a replicated reference to the team and
 * takes its name and index from that reference. CreateTeamData and DestroyTeamData wrap CreateItem
 * and DestroyItem with OnCreated and OnDestroyed.
 */
namespace Game.LeaderboardComponents
{
	using UnityEngine;
	using Utilities.Networking;
	using TankPlayerComponents;
	using TankPlayerTeamComponents;

	public abstract class LeaderboardTeamData<T> : LeaderboardParticipantData<T>, ILeaderboardParticipant
		where T : LeaderboardTeamData<T>, new()
	{
		protected TankPlayerTeam.TankPlayerTeamReference _team;

		public static T CreateTeamData(TankPlayerTeam team)
		{
			var data = CreateItem(null);
			data.OnCreated(team);
			return data;
		}
		public static void DestroyTeamData(T data, TankPlayerTeam team)
		{
			data.OnDestroyed(team);
			DestroyItem(data);
		}

		public override string name { get { return _team.name; } }
		public override int index { get { return _team.teamId; } }

		protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
		{
			// The team reference is written before the base state, and DeserializeNetworkState
			// must read in this same order.
			TankPlayerTeam.SerializeTankPlayerTeamReference(writer, _team);
			base.SerializeNetworkState(writer, connection);
		}
		protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
		{
			_team = TankPlayerTeam.DeserializeTankPlayerTeamReference(reader);
			base.DeserializeNetworkState(reader, messageDelay);
		}

		protected virtual void OnCreated(TankPlayerTeam team)
		{
			// Pairs with RemoveVisibilityProvider in OnDestroyed, which also resets the reference
			// to nullReference.
			AddVisibilityProvider(team);

			_team = new TankPlayerTeam.TankPlayerTeamReference(team);
		}
		protected virtual void OnDestroyed(TankPlayerTeam team)
		{
			RemoveVisibilityProvider(team);

			_team = TankPlayerTeam.TankPlayerTeamReference.nullReference;
		}
	}
}

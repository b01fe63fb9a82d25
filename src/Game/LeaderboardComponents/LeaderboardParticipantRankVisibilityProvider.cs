/*
 * Makes a participant's data visible to a connection only while its rank is below 10, which
 * matches the number of top-rank slots in Leaderboard.
 */
namespace Game.LeaderboardComponents
{
	using UnityEngine;
	using Utilities.Networking;
	
	public class LeaderboardParticipantRankVisibilityProvider : INetworkWorldConnectionVisibilityProvider
	{
		private ILeaderboardParticipant _participant;

		public LeaderboardParticipantRankVisibilityProvider(ILeaderboardParticipant participant)
		{
			_participant = participant;
		}

		bool INetworkWorldConnectionVisibilityProvider.IsConnectionVisible(NetworkTransportConnection connection)
		{
			return (_participant.rank < 10);
		}
	}
}

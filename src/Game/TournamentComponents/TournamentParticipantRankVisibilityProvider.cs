/*
 * Shows a participant to every connection only while its rank is under
 * Tournament.maxScoreboardSize, meaning ranks 0 to 2. The connection itself is not consulted.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game.TournamentComponents
{
	public class TournamentParticipantRankVisibilityProvider : INetworkWorldConnectionVisibilityProvider
	{
		//NON-SERIALIZED
		private ITournamentParticipant _participant;

		//INetworkWorldConnectionVisibilityProvider
		bool INetworkWorldConnectionVisibilityProvider.IsConnectionVisible(NetworkTransportConnection connection) { return _participant.rank < Tournament.maxScoreboardSize; }

		//INNER
		public TournamentParticipantRankVisibilityProvider(ITournamentParticipant participant)
		{
			_participant = participant;
		}
	}
}

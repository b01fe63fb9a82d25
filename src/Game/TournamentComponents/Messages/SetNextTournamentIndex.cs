/*
 * Network message that carries the next tournament index, with recipients and reliable sequenced
 * delivery set by its attribute. The index is packed into nextTournamentIndexBits bits, and that
 * width is not itself sent. Both ends must therefore set the same width before writing and
 * reading.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game.TournamentComponents.Messages
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
	public class SetNextTournamentIndex : NetworkWorldIdMessage<SetNextTournamentIndex>
	{
		//NON-SERIALIZED
		public int nextTournamentIndexBits;
		public int nextTournamentIndex;

		//NetworkWorldIdMessage
		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection) { writer.Write(nextTournamentIndex, nextTournamentIndexBits); }
		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay) { nextTournamentIndex = reader.ReadInt(nextTournamentIndexBits); }
		protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler) { return 0f; }
	}
}

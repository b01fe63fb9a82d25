/*
 * Network message that carries a participant's rank as one byte, so values range from 0 to 255.
 * ReadData reads it back with the same width.
 */
namespace Game.LeaderboardComponents
{
	using UnityEngine;
	using Utilities.Networking;

	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
	public class UpdateParticipantRank : NetworkWorldIdMessage<UpdateParticipantRank>
	{
		public byte rank = 0;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			writer.Write(rank);
		}
		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			rank = reader.ReadByte();
		}
	}
}

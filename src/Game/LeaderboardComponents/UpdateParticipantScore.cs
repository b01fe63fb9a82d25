/*
 * Network message that carries a score as a 16-bit short, so only scores from -32768 to 32767 fit.
 * The reader uses the same type.
 */
namespace Game.LeaderboardComponents
{
	using UnityEngine;
	using Utilities.Networking;

	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
	public class UpdateParticipantScore : NetworkWorldIdMessage<UpdateParticipantScore>
	{
		public short score = 0;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			writer.Write(score);
		}
		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			score = reader.ReadShort();
		}
	}
}

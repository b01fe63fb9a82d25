/*
 * Reassigns the player of a networked world object, sending the reference reliably and in order
 * through the TankPlayer serialize and deserialize helpers, so both ends share one encoding.
 */
using Utilities.Networking;

namespace Game.TankComponents.Messages
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
	public class ChangePlayerMessage : NetworkWorldIdMessage<ChangePlayerMessage>
	{
		public TankPlayer.TankPlayerReference player;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			TankPlayer.SerializeTankPlayerReference(writer, player);
		}

		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			player = TankPlayer.DeserializeTankPlayerReference(reader);
		}
	}
}

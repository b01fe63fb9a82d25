/*
 * Message from the remote authority to all peers that carries one player reference, written and
 * read with TankPlayer's reference serializers.
 */
namespace Game.TankPlayerTeamComponents.Messages
{
	using UnityEngine;
	using TankPlayerComponents;
	using Utilities.Networking;

	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
	public class Player : NetworkWorldIdMessage<Player>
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

/*
 * Broadcasts a new shield value to remote peers. Each recipient learns whether it owns the
 * referenced player, decided per connection at write time, and whether the value was predicted.
 * The shield is a single byte, so it is limited to 0 to 255.
 */
using Utilities.Networking;

namespace Game.TankComponents.Messages
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
	public class UpdateShieldMessage : NetworkWorldIdMessage<UpdateShieldMessage>
	{
		public TankPlayer.TankPlayerReference	player;
		public bool								playerIsLocalOwner;
		public bool								predicted;

		public byte								shield;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			writer.Write(player.owner == connection);
			writer.Write(predicted);
			writer.Write(shield);
		}

		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			playerIsLocalOwner = reader.ReadBool();
			predicted = reader.ReadBool();
			shield = reader.ReadByte();
		}

		protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
		{
			return 0;
		}
	}
}

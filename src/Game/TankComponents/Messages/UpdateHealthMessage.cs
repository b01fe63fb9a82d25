/*
 * Broadcasts a new health value to remote peers. Each recipient is told whether it owns the
 * referenced player, decided per connection at write time, and whether the value was predicted.
 * Health always follows in 10 bits, which ReadInt(10) must mirror.
 */
using Utilities.Networking;

namespace Game.TankComponents.Messages
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
	public class UpdateHealthMessage : NetworkWorldIdMessage<UpdateHealthMessage>
	{
		public TankPlayer.TankPlayerReference	player;
		public bool								playerIsLocalOwner;
		public bool								predicted;

		public int								health;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			writer.Write(player.owner == connection);
			writer.Write(predicted);
			writer.Write(health, 10);
		}

		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			playerIsLocalOwner = reader.ReadBool();
			predicted = reader.ReadBool();
			health = reader.ReadInt(10);
		}

		protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
		{
			return 0;
		}
	}
}

/*
 * Tells remote peers that a tank was damaged, with per-recipient data. Shield and health go on the
 * wire only when their flag is set, so readers should ignore those fields when the flag is false.
 * The write order and read order must stay matched field for field.
 */
using Utilities.Networking;

namespace Game.TankComponents.Messages
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
	public class DamagedMessage : NetworkWorldIdMessage<DamagedMessage>
	{
		public TankPlayer.TankPlayerReference	player;

		public bool								damagedByLocalOwner;
		public bool								predicted;

		public bool								tookShieldDamage;
		public bool								tookHealthDamage;

		public int								health;
		public byte								shield;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			// This is computed for each connection when the message is written. The player
			// reference itself is not sent and arrives on the reader as damagedByLocalOwner.
			writer.Write(player.owner == connection);
			writer.Write(predicted);

			writer.Write(tookShieldDamage);
			if (tookShieldDamage)
			{
				writer.Write(shield);
			}

			writer.Write(tookHealthDamage);
			if (tookHealthDamage)
			{
				// Health takes 10 bits here, and ReadData must read the same width.
				writer.Write(health, 10);
			}
		}

		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			damagedByLocalOwner = reader.ReadBool();
			predicted = reader.ReadBool();

			tookShieldDamage = reader.ReadBool();
			if (tookShieldDamage)
			{
				shield = reader.ReadByte();
			}

			tookHealthDamage = reader.ReadBool();
			if (tookHealthDamage)
			{
				health = reader.ReadInt(10);
			}
		}

		protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
		{
			return 0;
		}
	}
}

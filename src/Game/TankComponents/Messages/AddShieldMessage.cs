/*
 * Sends a shield gain for a networked world object reliably and in order, as an ownership flag
 * followed by a one-byte amount from 0 to 255, with no playback delay.
 */
using Utilities.Networking;
using UnityEngine;

namespace Game.TankComponents.Messages
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
	public class AddShieldMessage : NetworkWorldIdMessage<AddShieldMessage>
	{
		public TankPlayer.TankPlayerReference player;
		public bool shieldAddedByLocalOwner;
		public byte shield;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			// Computed per recipient connection, so each receiver learns only whether it owns the
			// player, not which player it is.
			writer.Write(player.owner == connection);
			writer.Write(shield);
		}

		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			shieldAddedByLocalOwner = reader.ReadBool();
			shield = reader.ReadByte();
		}

		protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
		{
			return 0f;
		}
	}
}

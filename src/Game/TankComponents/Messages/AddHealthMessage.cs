/*
 * Sends a health gain for a networked world object reliably and in order, with the amount packed
 * into 10 bits and no playback delay on arrival.
 */
using Utilities.Networking;
using UnityEngine;

namespace Game.TankComponents.Messages
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
	public class AddHealthMessage : NetworkWorldIdMessage<AddHealthMessage>
	{
		public TankPlayer.TankPlayerReference player;
		public bool healthGivenByLocalOwner;
		public int health;
		public bool vampire;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			// Evaluated per recipient connection, so the player reference itself is never sent,
			// only whether this receiver owns that player.
			writer.Write(player.owner == connection);
			writer.Write(health, 10);
			writer.Write(vampire);
		}

		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			healthGivenByLocalOwner = reader.ReadBool();
			health = reader.ReadInt(10);
			vampire = reader.ReadBool();
		}

		protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
		{
			return 0f;
		}
	}
}

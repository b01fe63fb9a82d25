/*
 * Sends a resource gain for a networked world object reliably and in order, packed as one unsigned
 * 16-bit value, so amounts above 65535 cannot be represented.
 */
using Utilities.Networking;

namespace Game.TankComponents.Messages
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
	public class AddResourcesMessage : NetworkWorldIdMessage<AddResourcesMessage>
	{
		public ushort resources;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			writer.Write(resources);
		}

		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			resources = reader.ReadUShort();
		}
	}
}

/*
 * Broadcasts a networked world object's invisibility state reliably and in order as a single bit,
 * which the reader restores into the same field.
 */
using Utilities.Networking;

namespace Game.TankComponents.Messages
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
	public class ChangeInvisibleMessage : NetworkWorldIdMessage<ChangeInvisibleMessage>
	{
		public bool invisible;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			writer.Write(invisible);
		}

		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			invisible = reader.ReadBool();
		}
	}
}

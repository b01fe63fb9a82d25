/*
 * Sends a compressed input snapshot to the local authority. CompressedInput both writes itself and
 * rebuilds itself from the reader, so the format lives in one place.
 */
using Utilities.Networking;

namespace Game.TankComponents.Messages
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.LocalAuthority, NetworkDeliveryType.ReliableSequenced)]
	public class UpdateInputMessage : NetworkWorldIdMessage<UpdateInputMessage>
	{
		public CompressedInput input;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			input.Write(writer);
		}

		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			input = new CompressedInput(reader);
		}
	}
}

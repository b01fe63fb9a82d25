/*
 * A payload-free request sent toward the local authority. Its arrival for a given world id is the
 * whole message, since nothing is written or read.
 */
using Utilities.Networking;

namespace Game.TankComponents.Messages
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.LocalAuthority, NetworkDeliveryType.ReliableSequenced)]
	public class EmptyRequest : NetworkWorldIdMessage<EmptyRequest>
	{
		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
		}

		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
		}
	}
}

/*
 * Signals that a tank was destroyed, with no payload. The player field is not serialized, so it
 * only has meaning on the sending side. Its playback delay is -1 rather than the 0 that sibling
 * messages return.
 */
using Utilities.Networking;

namespace Game.TankComponents.Messages
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
	public class DestroyedMessage : NetworkWorldIdMessage<DestroyedMessage>
	{
		public TankPlayer.TankPlayerReference	player;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
		}

		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
		}

		protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
		{
			return -1;
		}
	}
}

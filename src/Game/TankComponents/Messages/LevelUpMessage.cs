/*
 * Announces a level-up with no payload, timed from the receiver's measured message delay.
 */
using Utilities.Networking;

namespace Game.TankComponents.Messages
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
	public class LevelUpMessage : NetworkWorldIdMessage<LevelUpMessage>
	{
		protected float _playbackDelay;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
		}

		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			// This aims at playback 0.15 s after sending. A message delayed 0.05 s waits 0.1 s
			// more, and one later than 0.15 s gets a negative value.
			_playbackDelay = .15f - messageDelay;
		}

		protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
		{
			return _playbackDelay;
		}
	}
}

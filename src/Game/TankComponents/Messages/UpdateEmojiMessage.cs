/*
 * Sends a tank's chosen emoji settings to remote peers. The wire format is delegated to
 * EmojiSettings' own write and read helpers, so both ends stay in step. It asks for no playback
 * delay.
 */
using Game.Emojis;
using Utilities.Networking;

namespace Game.TankComponents.Messages
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
	public class UpdateEmojiMessage : NetworkWorldIdMessage<UpdateEmojiMessage>
	{
		public	EmojiSettings emoji;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			EmojiSettings.WriteEmojiSettings(writer, emoji);
		}

		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			emoji = EmojiSettings.ReadEmojiSettings(reader);
		}

		protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
		{
			return 0;
		}
	}
}

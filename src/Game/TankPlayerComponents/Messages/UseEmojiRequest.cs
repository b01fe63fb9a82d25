/*
 * Asks the LocalAuthority recipient to use an emoji, sending the chosen EmojiSettings through its
 * static write and read pair. The whole payload layout lives in that pair, so WriteEmojiSettings
 * and ReadEmojiSettings must change together.
 */
using Game.Emojis;
using UnityEngine;
using Utilities.Networking;

namespace Game.TankPlayerComponents.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.LocalAuthority, NetworkDeliveryType.ReliableSequenced)]
    public class UseEmojiRequest : NetworkWorldIdMessage<UseEmojiRequest>
    {
        //data
        public EmojiSettings emoji;

        //methods
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            EmojiSettings.WriteEmojiSettings(writer, emoji);
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            emoji = EmojiSettings.ReadEmojiSettings(reader);
        }
    }
}

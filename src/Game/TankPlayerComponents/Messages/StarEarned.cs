/*
 * Tells RemoteAuthority_LocalOwner recipients how many stars were earned, as a ushort from 0 to
 * 65535, with no playback delay. SetStars, by contrast, broadcasts one byte to RemoteAuthority_All
 * and so carries a narrower range.
 */
using Utilities.Networking;

namespace Game.TankPlayerComponents.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_LocalOwner, NetworkDeliveryType.ReliableSequenced)]
    public class StarEarned : NetworkWorldIdMessage<StarEarned>
    {
        //data
        public ushort stars;

        //methods
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            writer.Write(stars);
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            stars = reader.ReadUShort();
        }

        protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
        {
            return 0.0f;
        }
    }
}

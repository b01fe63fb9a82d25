/*
 * Broadcasts a star count to RemoteAuthority_All recipients as one byte.
 */
using Utilities.Networking;

namespace Game.TankPlayerComponents.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
    public class SetStars : NetworkWorldIdMessage<SetStars>
    {
        //data
        public int stars;

        //methods
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            // The cast keeps only the low 8 bits, so the count arrives intact only in 0 to 255.
            // For example, 300 arrives as 44.
            writer.Write((byte)stars);
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            stars = reader.ReadByte();
        }
    }
}

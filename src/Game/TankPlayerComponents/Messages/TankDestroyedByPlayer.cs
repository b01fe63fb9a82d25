/*
 * Tells RemoteAuthority_LocalOwner recipients which player destroyed the tank, sent as a
 * TankPlayerReference through TankPlayer's serializer pair. It does not override the playback
 * delay, so it keeps whatever delay the base message type applies.
 */
using Utilities.Networking;

namespace Game.TankPlayerComponents.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_LocalOwner, NetworkDeliveryType.ReliableSequenced)]
    public class TankDestroyedByPlayer : NetworkWorldIdMessage<TankDestroyedByPlayer>
    {
        //data
        public TankPlayer.TankPlayerReference player;

        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            TankPlayer.SerializeTankPlayerReference(writer, player);
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            player = TankPlayer.DeserializeTankPlayerReference(reader);
        }
    }
}

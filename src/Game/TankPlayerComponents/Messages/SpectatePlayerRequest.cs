/*
 * Asks the LocalAuthority recipient to spectate a given player, encoded as a TankPlayerReference
 * through TankPlayer's serializer pair. TankDestroyedByPlayer uses the same pair, so the two
 * messages share one player encoding.
 */
using Game.TankComponents.Settings;
using Utilities.Networking;

namespace Game.TankPlayerComponents.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.LocalAuthority, NetworkDeliveryType.ReliableSequenced)]
    public class SpectatePlayerRequest : NetworkWorldIdMessage<SpectatePlayerRequest>
    {
        //data
        public TankPlayer.TankPlayerReference player;

        //methods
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

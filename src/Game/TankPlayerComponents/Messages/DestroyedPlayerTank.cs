/*
 * Delivers a DestroyedPlayerTankInfo to RemoteAuthority_LocalOwner recipients and hands both
 * directions to that type's own static write and read helpers.
 */
using Utilities.Networking;

namespace Game.TankPlayerComponents.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_LocalOwner, NetworkDeliveryType.ReliableSequenced)]
    public class DestroyedPlayerTank : NetworkWorldIdMessage<DestroyedPlayerTank>
    {
        //data
        public DestroyedPlayerTankInfo info;

        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            // The write helper is also given the connection, while the read helper takes only the
            // reader, so the field layout is defined entirely inside that pair.
            DestroyedPlayerTankInfo.WriteDestroyedPlayerTankInfo(writer, info, connection);
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            info = DestroyedPlayerTankInfo.ReadDestroyedPlayerTankInfo(reader);
        }
    }
}

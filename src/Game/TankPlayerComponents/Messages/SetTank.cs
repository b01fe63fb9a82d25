/*
 * Broadcasts which player tank an object uses to RemoteAuthority_All recipients, as a
 * PlayerTankReference serialized by that type's own static pair. The using static import brings
 * PlayerTankReference in from PlayerTank without qualification.
 */
using static Game.TankComponents.PlayerTank;
using Utilities.Networking;

namespace Game.TankPlayerComponents.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
    public class SetTank : NetworkWorldIdMessage<SetTank>
    {
        //data
        public PlayerTankReference tankReference;

        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            PlayerTankReference.SerializeTankReference(writer, tankReference);
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            tankReference = PlayerTankReference.DeserializeTankReference(reader);
        }
    }
}

/*
 * Broadcasts a Tank settings object to RemoteAuthority_All recipients. The field layout lives
 * entirely in Tank.WriteTankSettings and Tank.ReadTankSettings, so changing one requires changing
 * the other to keep the stream aligned.
 */
using Game.TankComponents.Settings;
using Utilities.Networking;

namespace Game.TankPlayerComponents.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
    public class SetTankSettings : NetworkWorldIdMessage<SetTankSettings>
    {
        //data
        public Tank settings;

        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            Tank.WriteTankSettings(writer, settings);
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            settings = Tank.ReadTankSettings(reader);
        }
    }
}

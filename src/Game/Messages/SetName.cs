/*
 * Sends a name to RemoteAuthority_All recipients through NetworkWorldStringRegistry, keyed by
 * id.index, instead of writing the string straight into the bit stream.
 */
using Utilities.Networking;

namespace Game.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
    public class SetName : NetworkWorldIdMessage<SetName>
    {
        //data
        public NetworkWorldId id;

        public string name;

        //methods
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            NetworkWorldStringRegistry.WriteString(writer, connection, id.index, name);
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            // The receiving instance's id must already be set before ReadData runs, because its
            // index picks the registry slot the string is read from.
            name = NetworkWorldStringRegistry.ReadString(reader, id.index);
        }
    }
}

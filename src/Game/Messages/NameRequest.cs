/*
 * Carries a player name toward the LocalAuthority recipient over reliable sequenced delivery.
 * WriteData and ReadData both pass shouldDeduplicate: true, and the two flags must match so the
 * reader parses the string the way it was written.
 */
using Utilities.Networking;

namespace Game.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.LocalAuthority, NetworkDeliveryType.ReliableSequenced)]
    public class NameRequest : NetworkWorldIdMessage<NameRequest>
    {
        //data
        public string name;

        //methods
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            writer.Write(name, shouldDeduplicate: true);
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            name = reader.ReadString(shouldDeduplicate: true);
        }
    }
}

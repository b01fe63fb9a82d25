/*
 * Sends a player count to RemoteAuthority_All recipients as an unsigned integer that uses only as
 * many bits as GetBitsForValue(100) returns.
 */
using Utilities.Networking;

namespace Game.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
    public class SetPlayers : NetworkWorldIdMessage<SetPlayers>
    {
        //data
        public int players;

        //methods
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            // No sign bit is written, and the reader uses the same bit count, so both sides must
            // change together if the cap of 100 changes.
            writer.Write(players, maxBits: BitUtilities.GetBitsForValue(100), writeSign: false);
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            players = reader.ReadInt(maxBits: BitUtilities.GetBitsForValue(100), readSign: false);
        }
    }
}

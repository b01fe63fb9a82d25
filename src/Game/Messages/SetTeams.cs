/*
 * Sends a team count to RemoteAuthority_All recipients as an unsigned integer that uses only as
 * many bits as GetBitsForValue(64) returns.
 */
using Utilities.Networking;

namespace Game.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
    public class SetTeams : NetworkWorldIdMessage<SetTeams>
    {
        //data
        public int teams;

        //methods
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            // No sign bit is written, and the reader uses the same bit count, so both sides must
            // change together if the cap of 64 changes.
            writer.Write(teams, maxBits: BitUtilities.GetBitsForValue(64), writeSign: false);
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            teams = reader.ReadInt(maxBits: BitUtilities.GetBitsForValue(64), readSign: false);
        }
    }
}

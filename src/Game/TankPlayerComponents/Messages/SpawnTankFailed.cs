/*
 * Tells RemoteAuthority_LocalOwner recipients why a tank spawn failed, sending the reason enum as
 * an unsigned integer.
 */
using Utilities.Networking;

namespace Game.TankPlayerComponents.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_LocalOwner, NetworkDeliveryType.ReliableSequenced)]
    public class SpawnTankFailed : NetworkWorldIdMessage<SpawnTankFailed>
    {
        //data
        public SpawnTankFailedReason reason;

        //methods
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            // The bit count is sized from Timeout's value, so every reason must have a value from
            // 0 up to Timeout. A member above Timeout or below zero would not fit.
            writer.Write((int)reason, maxBits: BitUtilities.GetBitsForValue((int)SpawnTankFailedReason.Timeout), writeSign: false);
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            reason = (SpawnTankFailedReason)reader.ReadInt(maxBits: BitUtilities.GetBitsForValue((int)SpawnTankFailedReason.Timeout), readSign: false);
        }
    }
}

/*
 * Sends a respawn delay to RemoteAuthority_LocalOwner recipients as a single byte, so it ranges
 * from 0 to 255. It returns zero playback delay, so the value is applied without waiting.
 */
using Utilities.Networking;

namespace Game.TankPlayerComponents.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_LocalOwner, NetworkDeliveryType.ReliableSequenced)]
    public class SetRespawnDelay : NetworkWorldIdMessage<SetRespawnDelay>
    {
        //data
        public byte respawnDelay;

        //methods
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            writer.Write(respawnDelay);
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            respawnDelay = reader.ReadByte();
        }

        protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
        {
            return 0.0f;
        }
    }
}

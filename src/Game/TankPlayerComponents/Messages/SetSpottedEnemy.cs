/*
 * Sends one flag saying whether an enemy is spotted to RemoteAuthority_RemoteOwner recipients. A
 * single bool is written and read, and zero playback delay means the change is not held back.
 */
using Utilities.Networking;

namespace Game.TankPlayerComponents.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_RemoteOwner, NetworkDeliveryType.ReliableSequenced)]
    public class SetSpottedEnemy : NetworkWorldIdMessage<SetSpottedEnemy>
    {
        //data
        public bool spottedEnemy;

        //methods
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            writer.Write(spottedEnemy);
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            spottedEnemy = reader.ReadBool();
        }

        protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
        {
            return 0.0f;
        }
    }
}

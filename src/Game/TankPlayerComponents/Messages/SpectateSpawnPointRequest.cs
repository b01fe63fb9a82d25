/*
 * Asks the LocalAuthority recipient to spectate a spawn point, sent as a NetworkWorldId reference.
 */
using Game.TankComponents.Settings;
using Utilities.Networking;

namespace Game.TankPlayerComponents.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.LocalAuthority, NetworkDeliveryType.ReliableSequenced)]
    public class SpectateSpawnPointRequest : NetworkWorldIdMessage<SpectateSpawnPointRequest>
    {
        //data
        public SpawnPoint spawnPoint;

        //methods
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            // spawnPoint must be set before sending, because its id is read directly.
            NetworkWorldId.SerializeReference(writer, spawnPoint.id);
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            // The as cast gives null when the referenced object is not a SpawnPoint.
            spawnPoint = NetworkWorldId.DeserializeReference(reader).networkObject as SpawnPoint;
        }
    }
}

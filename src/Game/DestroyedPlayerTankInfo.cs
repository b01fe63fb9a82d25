/*
 * Carries the player who destroyed a tank and that player's name, and reads and writes them over
 * the network. The writer puts the player reference first, then the name only for a non-null
 * player, and the reader follows the same order.
 */
using Game;
using Utilities.Networking;
using UnityEngine;

namespace Game
{
    public struct DestroyedPlayerTankInfo
    {
        public string name { get; private set; }
        public TankPlayer.TankPlayerReference player { get; private set; }

        public static void WriteDestroyedPlayerTankInfo(BitWriter writer, DestroyedPlayerTankInfo info, NetworkTransportConnection connection)
        {
            info.Serialize(writer, connection);
        }

        public static DestroyedPlayerTankInfo ReadDestroyedPlayerTankInfo(BitReader reader)
        {
            return new DestroyedPlayerTankInfo(reader);
        }

        public DestroyedPlayerTankInfo(TankPlayer player)
        {
            this.player = new TankPlayer.TankPlayerReference(player);
            if (this.player.isNullReference)
            {
                // A null player reference gets an empty name, so name is never left null.
                name = "";
            }
            else
            {
                name = player.name;
            }
        }

        private DestroyedPlayerTankInfo(BitReader reader)
        {
            player = TankPlayer.DeserializeTankPlayerReference(reader);
            if (!player.isNullReference)
            {
                // The name is read through the world string registry under the player's id,
                // matching what Serialize writes for a non-null player.
                name = NetworkWorldStringRegistry.ReadString(reader, player.playerId);
            }
            else
            {
                name = "";
            }
        }

        private void Serialize(BitWriter writer, NetworkTransportConnection connection)
        {
            TankPlayer.SerializeTankPlayerReference(writer, player);
            if (!player.isNullReference)
            {
                NetworkWorldStringRegistry.WriteString(writer, connection, player.playerId, name);
            }
        }
    }
}

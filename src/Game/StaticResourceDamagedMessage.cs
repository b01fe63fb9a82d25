/*
 * Sends a static resource's health as one byte plus a flag, reliably and in sequence, with zero
 * playback delay so it is handled as soon as possible.
 */
namespace Game
{
    using UnityEngine;
    using Utilities.Networking;

    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
    public class StaticResourceDamagedMessage : NetworkWorldIdMessage<StaticResourceDamagedMessage>
    {
        public TankPlayer.TankPlayerReference player;
        public bool damagedByLocalOwner;
        public byte health;

        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            // The flag is computed at write time for each connection, so each recipient learns
            // whether it owns the damaging player; the player reference itself is never written
            // and stays unset on the reader.
            writer.Write(this.player.owner == connection);
            writer.Write(this.health);
        }

        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            this.damagedByLocalOwner = reader.ReadBool();
            this.health = reader.ReadByte();
        }
        protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
        {
            return 0;
        }
    }
}

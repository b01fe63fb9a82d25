/*
 * Tells RemoteAuthority_LocalOwner recipients that an engram dropped. It sends the engram with its
 * tank tier and then the world position, and it applies no playback delay.
 */
using Game.Drops;
using Game.TankComponents.Settings;
using UnityEngine;
using Utilities.Networking;

namespace Game.TankPlayerComponents.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_LocalOwner, NetworkDeliveryType.ReliableSequenced)]
    public class EngramDropped : NetworkWorldIdMessage<EngramDropped>
    {
        //data
        public Engram engram;
        public TankTier tier;
        public Vector2 position;

        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            // Drop<Engram>.Write packs engram and tier together, and Read returns the engram and
            // puts the tier in its out parameter, so the pair must stay ahead of the position.
            Drop<Engram>.Write(writer, engram, tier);
            writer.Write(position.x);
            writer.Write(position.y);
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            engram = Drop<Engram>.Read(reader, out tier);
            // C# evaluates constructor arguments left to right, so x is read before y, which
            // matches the write order.
            position = new Vector2(reader.ReadFloat(), reader.ReadFloat());
        }

        protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
        {
            return 0.0f;
        }
    }
}

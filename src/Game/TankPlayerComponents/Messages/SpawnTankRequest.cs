/*
 * Asks the LocalAuthority recipient to spawn a tank at a position, sent as two full floats, x then
 * y.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game.TankPlayerComponents.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.LocalAuthority, NetworkDeliveryType.ReliableSequenced)]
    public class SpawnTankRequest : NetworkWorldIdMessage<SpawnTankRequest>
    {
        //data
        public Vector2 position;

        //methods
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            writer.Write(position.x);
            writer.Write(position.y);
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            // Constructor arguments are evaluated left to right, so the first float read becomes
            // x, which matches the write order.
            position = new Vector2(reader.ReadFloat(), reader.ReadFloat());
        }
    }
}

/*
 * Streams an objective indicator's position as a quantized delta from the last synced position
 * instead of as absolute coordinates. The receiver adds each delta onto the indicator's stored
 * lastSyncedPosition.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game.ObjectiveIndicatorComponents.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
    public class UpdatePlayerPosition : NetworkWorldIdMessage<UpdatePlayerPosition>
    {
        //data
        public TankObjectiveIndicator indicator;

        public Vector2 lastSyncedPosition, position;

        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            // Each axis delta is written as 8 signed bits against a max of 2.0, and the reader
            // must use the same three values.
            Vector2 deltaPosition = position - lastSyncedPosition;

            writer.Write(deltaPosition.x, max: 2.0f, bits: 8, signed: true);
            writer.Write(deltaPosition.y, max: 2.0f, bits: 8, signed: true);
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            // Deltas accumulate into indicator.lastSyncedPosition, so indicator must be set before
            // reading, and each message must be applied once and in order. For example, a stored
            // (3, 1) plus a delta of (0.5, -0.25) gives about (3.5, 0.75).
            indicator.lastSyncedPosition.x += reader.ReadFloat(max: 2.0f, bits: 8, signed: true);
            indicator.lastSyncedPosition.y += reader.ReadFloat(max: 2.0f, bits: 8, signed: true);
            position = indicator.lastSyncedPosition;
        }
    }
}

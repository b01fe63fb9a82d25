/*
 * Sends a control point's remaining resource drops in a bit width derived from maxResourceDrops,
 * under the RemoteAuthority_All recipient type with reliable, sequenced delivery.
 */
namespace Game
{
    using UnityEngine;
    using Utilities.Networking;

    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
    public class ControlPointUpdateResourcesMessage : NetworkWorldIdMessage<ControlPointUpdateResourcesMessage>
    {
        public int maxResourceDrops;

        public int remainingResourceDrops;

        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            // maxResourceDrops is never written, so the reader must already hold the same value
            // before ReadData runs; a different value changes the width and misreads the count.
            writer.Write(this.remainingResourceDrops, BitUtilities.GetBitsForValue(this.maxResourceDrops));
        }

        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            this.remainingResourceDrops = reader.ReadInt(BitUtilities.GetBitsForValue(this.maxResourceDrops));
        }
    }
}

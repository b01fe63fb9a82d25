/*
 * Defines a reliable, sequenced world-id message with the RemoteAuthority_All recipient type that
 * writes and reads nothing, so its arrival alone is the whole signal.
 */
namespace Game
{
    using UnityEngine;
    using Utilities.Networking;

    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
    public class ControlPointChangeActiveMessage : NetworkWorldIdMessage<ControlPointChangeActiveMessage>
    {
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
        }

        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
        }
    }
}

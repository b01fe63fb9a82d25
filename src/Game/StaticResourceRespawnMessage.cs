/*
 * Defines a reliable, sequenced message with the RemoteAuthority_All recipient type for a static
 * resource respawn; no data is written or read, so its arrival is the whole signal.
 */
namespace Game
{
    using UnityEngine;
    using Utilities.Networking;
    
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
    public class StaticResourceRespawnMessage : NetworkWorldIdMessage<StaticResourceRespawnMessage>
    {
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
        }

        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
        }
    }
}

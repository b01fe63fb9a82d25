/*
 * Server-to-client reliable sequenced message: the server writes its manager's server vars, the
 * client reads them into its own copy, and then the base hands the message to the read callback.
 */
using System;

namespace Utilities.Networking
{
    /// <summary>
    /// Sent by the server once a connection is accepted; carries the server vars to the client.
    /// </summary>
    [NetworkTransportMessage(NetworkDeliveryType.ReliableSequenced)]
    public class NetworkTransportManagerAcknowledgeConnectionMessage : NetworkTransportMessageReceiveClient<NetworkTransportManagerAcknowledgeConnectionMessage>
    {
        public NetworkTransportManagerAcknowledgeConnectionMessage(Action<NetworkTransportManagerAcknowledgeConnectionMessage> readCallback) : base(readCallback)
        {
        }

        protected override void WriteValues(BitWriter writer, NetworkTransportConnection connection)
        {
            NetworkTransportManager.instance.serverVars.SerializeVars(writer);
        }

        protected override void ReadValues(BitReader reader, NetworkTransportConnection connection)
        {
            // Overwrites the client's server vars in place; the callback runs only after this
            // returns, so it sees the new values.
            NetworkTransportManager.instance.serverVars.DeserializeVars(reader);
        }
    }
}

/*
 * Built per message type when a message registers with the transport; a message stores it as its
 * info, and a message without one is not valid. Its setters are protected, so only this class or
 * subclasses change it.
 */
using System;

namespace Utilities.Networking.Internal
{
    /// <summary>
    /// The id, side and delivery of one message type on this peer.
    /// </summary>
    public class NetworkTransportMessageInfo
    {
        public Type type { get; protected set; }
        public NetworkTransportMessageState state { get; protected set; }
        public NetworkDeliveryType deliveryType { get; protected set; }
        public int id { get; protected set; }
        /// <summary>
        /// True when this peer sends the message type rather than receiving it.
        /// </summary>
        public bool writeMessage { get { return state == NetworkTransportMessageState.Write; } }

        public NetworkTransportMessageInfo(Type type, NetworkTransportMessageState state, NetworkDeliveryType deliveryType, int id)
        {
            this.type = type;
            this.state = state;
            this.deliveryType = deliveryType;
            this.id = id;
        }
    }
}

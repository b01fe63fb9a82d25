using System;
using Utilities.Networking.Internal;

namespace Utilities.Networking
{
    /// <summary>
    /// Provides logic for sending messages from the server to one client
    /// </summary>
    /// <remarks>
    /// Messages of this type are written by the server and read by the client.
    /// </remarks>
    [NetworkTransportMessageIOType(NetworkTransportMessageIOType.WriteServerReadClient)]
    public abstract class NetworkTransportMessageReceiveClient : NetworkTransportMessage
    {
        /// <summary>
        /// Sends the message to the client of the connection
        /// </summary>
        public void Send(NetworkTransportConnection connection)
        {
            NetworkTransportManager.instance.SendMessage(this, connection);
        }
    }

    /// <summary>
    /// Server to client message whose reader hands each received message to a callback.
    /// </summary>
    public abstract class NetworkTransportMessageReceiveClient<T> : NetworkTransportMessageReceiveClient
        where T : NetworkTransportMessageReceiveClient<T>
    {
        private Action<T> _readCallback;

        public NetworkTransportMessageReceiveClient(Action<T> readCallback)
        {
            _readCallback = readCallback;
        }

        protected override void OnValuesRead(NetworkTransportConnection connection)
        {
            if (_readCallback != null)
            {
                _readCallback((T)this);
            }
        }
    }
}

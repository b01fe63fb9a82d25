using UnityEngine;
using Utilities.Networking.Internal;

namespace Utilities.Networking
{
    /// <summary>
    /// Provides logic for sending and receiving messages over the network
    /// </summary>
    /// <remarks>
    /// Messages of this type are written by the client and read by the server.
    /// </remarks>
    [NetworkTransportMessageIOType(NetworkTransportMessageIOType.WriteClientReadServer)]
    public abstract class NetworkTransportMessageReceiveServerSingleton : NetworkTransportMessage
    {
        /// <summary>
        /// Sends the message to the server
        /// </summary>
        public void Send()
        {
            // The message always goes over the client connection, so on a host it reaches the
            // server through the local client rather than being dispatched directly.
            NetworkTransportManager.instance.SendMessage(this, NetworkTransportManager.instance.clientConnection);
        }
    }
}

namespace Utilities.Networking
{
    /// <summary>
    /// Client to server message whose reader hands each received message and its sender to a
    /// callback.
    /// </summary>
    public abstract class NetworkTransportMessageReceiveServerSingleton<T> : NetworkTransportMessageReceiveServerSingleton
        where T : NetworkTransportMessageReceiveServerSingleton<T>
    {
        private System.Action<T, NetworkTransportConnection> _readCallback;

        public NetworkTransportMessageReceiveServerSingleton(System.Action<T, NetworkTransportConnection> readCallback)
        {
            _readCallback = readCallback;
        }

        protected override void OnValuesRead(NetworkTransportConnection connection)
        {
            if (_readCallback != null)
            {
                _readCallback((T)this, connection);
            }
        }
    }
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Utilities.Networking
{
    /// <summary>
    /// Compares delivery types by their enum value; the hash is the underlying integer, so equal
    /// values always share a hash.
    /// </summary>
    public class QosEqualityComparer : IEqualityComparer<NetworkDeliveryType>
    {
        public int GetHashCode(NetworkDeliveryType type)
        {
            return (int)type;
        }

        public bool Equals(NetworkDeliveryType type0, NetworkDeliveryType type1)
        {
            return type0 == type1;
        }
    }
    /// <summary>
    ///   Monitors network transport messages
    /// </summary>
    public class NetworkTransportManagerMonitor : MonoBehaviour
    {
        public int port = 7777;
        /// <summary>
        ///   Gets the channel.
        /// </summary>
        /// <remarks>
        ///   Only one channel is needed at the moment
        /// </remarks>
        public byte channel { get; protected set; }
        /// <summary>
        ///   Gets the socket id.
        /// </summary>
        /// <value>
        ///   The socket id of the computer.
        /// </value>
        public int socketId { get; protected set; }

        /// <summary>
        ///   Gets the connections.
        /// </summary>
        /// <value>
        ///   The connections that the manager has access to.
        /// </value>
        /// <remarks>
        ///   Currently only the host has access to these connections
        /// </remarks>
        public List<Connection> connections { get; protected set; }

        /// <summary>
        ///   Gets the average sent bytes. Used to evaluate whether too many messages are being passed.
        /// </summary>
        public float averageSentBytes { get; protected set; }

        /// <summary>
        ///   Gets the average sent reliable sequenced bytes. Used to evaluate whether too many messages are
        ///   being passed.
        /// </summary>
        public float averageSentReliableSequencedBytes { get; protected set; }

        /// <summary>
        ///   Gets the average sent unreliable bytes. Used to evaluate whether too many messages are being
        ///   passed.
        /// </summary>
        public float averageSentUnreliableBytes { get; protected set; }

        protected BitWriter _writer;
        protected BitReader _reader;
        protected byte[] _buffer;
        protected float _lastUpdateTime;
        protected int _sentReliableSequencedBytes;
        protected int _sentUnreliableSequencedBytes;

        /// <summary>
        /// The read and write helpers share the single 1024-byte buffer, so a received packet
        /// overwrites whatever was being written.
        /// </summary>
        protected void Awake()
        {
            _buffer = new byte[1024];
            _writer = new BitWriter(_buffer);
            _reader = new BitReader(_buffer);

            ConnectionConfig config = new ConnectionConfig();
            // Only one unreliable channel is added; its id is kept so sends and receives agree on
            // the channel.
            channel = config.AddChannel(QosType.Unreliable);

            // Both setups assign socketId, so it ends up holding the client host; Update receives
            // events from every host.
            this.SetupServer(config);
            this.SetupClient(config);
        }

        protected void Update()
        {
            int hostId, connectionId, channelId, receivedBufferSize;
            byte error;

            // Drains every pending event in one frame; the loop ends only when the transport
            // reports Nothing.
            NetworkEventType type = NetworkTransport.Receive(out hostId, out connectionId, out channelId,
                _buffer, _buffer.Length, out receivedBufferSize, out error);

            while (type != NetworkEventType.Nothing)
            {
                // Events carrying an error are skipped rather than dispatched, but polling
                // continues with the next event.
                if (error == (byte)NetworkError.Ok)
                {
                    // Every event is offered to both the server and client handlers, each of which
                    // picks the event types it cares about.
                    this.UpdateServer(type, connectionId, channelId,
                        receivedBufferSize);
                    this.UpdateClient(type, connectionId, channelId,
                        receivedBufferSize);
                }
                type = NetworkTransport.Receive(out hostId, out connectionId, out channelId,
                    _buffer, _buffer.Length, out receivedBufferSize, out error);
            }
        }

        protected void UpdateServer(NetworkEventType type, int connectionId, int channelId,
            int receivedBufferSize)
        {
            switch (type)
            {
                case NetworkEventType.ConnectEvent:
                    this.AddConnection(connectionId);
                    break;
                case NetworkEventType.DisconnectEvent:
                    this.RemoveConnection(connectionId);
                    break;
            }
        }

        protected void UpdateClient(NetworkEventType type, int connectionId, int channelId,
            int receivedBufferSize)
        {

        }

        protected void SetupServer(ConnectionConfig connectionConfig)
        {
            // The topology allows a single connection on this host.
            HostTopology topology = new HostTopology(connectionConfig, 1);
            this.socketId = NetworkTransport.AddHost(topology, this.port);
            // The list is created here, so RemoveConnection on a monitor whose server was never
            // set up would find no list.
            this.connections = new List<Connection>();
        }

        protected void SetupClient(ConnectionConfig connectionConfig)
        {
            HostTopology topology = new HostTopology(connectionConfig, 1);
            this.socketId = NetworkTransport.AddHost(topology);
        }

        protected void AddConnection(int connectionId)
        {
        }

        protected void RemoveConnection(int connectionId)
        {
            // Stops at the first match and removes only that entry; an unknown id leaves the list
            // unchanged.
            int index = -1;
            for (int i = 0; i < connections.Count; ++i)
            {
                if (connections[i].id == connectionId)
                {
                    index = i;
                    break;
                }
            }

            if (index >= 0)
            {
                connections.RemoveAt(index);
            }
        }

        protected void WriteState()
        {
        }

        protected void ReadState()
        {
        }
    }

    /// <summary>
    ///   Representation of a connection, a situation when one client is connected to a host
    /// </summary>
    public class NetworkTransportConnection : Connection
    {
        /// <summary>
        ///   Gets the user id of the connected client.
        /// </summary>
        public string userId { get; protected set; }
        /// <summary>
        ///   Gets the display name of the connected client.
        /// </summary>
        public string displayName { get; protected set; }

        /// <summary>
        ///   Gets or sets the last message received time.
        /// </summary>
        /// <value>
        ///   The last message received time.
        /// </value>
        public float lastMessageReceivedTime { get; set; }

        /// <summary>
        ///   Initializes a new instance of the <see cref="NetworkTransportConnection"/> class.
        /// </summary>
        /// <param name="peer">ENet peer.</param>
        public NetworkTransportConnection(ENet.Peer peer, string userId, string displayName)
            : base(peer)
        {
            // The receive time starts at creation, so a fresh connection is not treated as silent
            // before any message arrives.
            this.userId = userId;
            this.displayName = displayName;
            this.lastMessageReceivedTime = Time.time;
        }
    }
}

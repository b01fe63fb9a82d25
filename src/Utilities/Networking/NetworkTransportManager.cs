/*
 * Runs an ENet host as a client, server or host, handling every queued network event each frame
 * and turning received packets into typed messages. Initialize sets up the buffers and numbers the
 * message types by reflection. It then creates the host and registers any messages built before it
 * ran. On a server, a peer's first packet is taken as an ASCII ticket and checked with the
 * backend. Only an accepted ticket creates a connection; it is stored by peer ID, announced, and
 * sent an acknowledge message that raises onClientConnected on the client. Every message is
 * written or read through one shared buffer pair, one message at a time.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using BackendPlatform;
using BackendPlatform.Server;
using ENet;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Event = ENet.Event;
using EventType = ENet.EventType;

namespace Utilities.Networking
{
    public class NetworkTransportManager : Singletons.SingletonMonoBehaviour<NetworkTransportManager>
    {
        protected const string _connectId = "Ballz";

        protected static NetworkTransportManagerConfiguration _configuration;

        /// <summary>
        /// Writes are ignored once the singleton instance exists and has run Initialize, so state,
        /// addresses, port and ticket cannot change under a live host; reads always return the
        /// shared static value.
        /// </summary>
        public static NetworkTransportManagerConfiguration configuration
        {
            get { return _configuration; }
            set
            {
                if (_instance == null || !_instance._initialized)
                {
                    _configuration = value;
                }
            }
        }

        #region Events

        public static event Action onClientConnected;
        public static event Action<string> onClientDisconnected;
        public static event Action<NetworkTransportConnection> onConnectionCreatedServer;
        public static event Action<NetworkTransportConnection, string> onConnectionDestroyedServer;

        #endregion
        #region Instance

        /// <summary>
        /// If true we've already been initialized and should be ignored when loaded.
        /// </summary>
        protected bool _initialized;
        /// <summary>
        /// The ENet host is null before Initialize and after Stop or OnDestroy; Update, Stop,
        /// Disconnect and SendConnectionTicket check for that.
        /// </summary>
        protected Host _host;
        /// <summary>
        /// Keyed by ENet peer ID. Only peers whose ticket was accepted, or any peer under
        /// localHost, appear here, so a Receive from an absent peer is read as a ticket.
        /// </summary>
        protected Dictionary<uint, NetworkTransportConnection> _idSortedServerConnections;
        /// <summary>
        /// Peer IDs that disconnected while they had no connection; a ticket callback that finds
        /// its peer here discards its result.
        /// </summary>
        protected HashSet<long> _removedServerConnectionIds; 
        /// <summary>
        /// Peer IDs whose backend ticket check has not answered yet.
        /// </summary>
        protected HashSet<long> _pendingTicketIds;
        protected Dictionary<Type, Internal.NetworkTransportMessageInfo> _messageInfo;
        /// <summary>
        /// Handlers indexed by read-side message id, sized to the read count by
        /// PopulateMessageInfo; a null slot means no handler is registered for that id.
        /// </summary>
        protected Internal.NetworkTransportMessage[] _receivedMessages;
        /// <summary>
        /// Widths of the message-id prefix written before, and read at the start of, each message;
        /// derived from the write and read counts.
        /// </summary>
        protected int _sentMessageIdBits;
        protected int _receivedMessageIdBits;
        /// <summary>
        /// The writer and reader wrap the two buffers and are reused for every message, so each
        /// message is fully written and sent, or fully read, before the next one starts.
        /// </summary>
        protected BitWriter _writer;
        protected BitReader _reader;
        protected byte[] _writeBuffer;
        protected byte[] _readBuffer;
        /// <summary>
        /// Message used to Send the server connection data to clients after they join.
        /// </summary>
        protected NetworkTransportManagerAcknowledgeConnectionMessage _acknowledgeConnectionMessage;
        protected List<NetworkTransportConnection> _removedServerConnections;
        /// <summary>
        /// Each address fallback is tried once. ConnectClient sets both flags, so a timeout after a
        /// successful connect ends the session instead of redialling.
        /// </summary>
        protected bool _triedIPV6;
        protected bool _triedDNS;
        protected Peer _clientPeer;
        /// <summary>
        /// Created with the field so that messages built before Initialize can be queued here.
        /// </summary>
        protected List<Internal.NetworkTransportMessage> _pendingMessages = new List<Internal.NetworkTransportMessage>();
        /// <summary>
        /// Bytes counted in the current one-second window, and the Time.time at which that window
        /// ends.
        /// </summary>
        protected int _receivedBytes;
        protected float _receivedBytesSecondEnd;

        #endregion
        #region Properties

        public int socketId { get; protected set; }
        /// <summary>
        /// Reads the static configuration, so configuration must be assigned before state, isServer
        /// or isClient are used.
        /// </summary>
        public NetworkTransportManagerState state { get { return _configuration.state; } }

        /// <summary>
        /// Host counts as both server and client; code that tests isServer first therefore takes
        /// the server path for a Host.
        /// </summary>
        public bool isServer
        {
            get { return state == NetworkTransportManagerState.Host ||
                         state == NetworkTransportManagerState.Server; }
        }
        public bool isClient { get { return state == NetworkTransportManagerState.Client ||
                                            state == NetworkTransportManagerState.Host; } }
        public NetworkTransportManagerServerVars serverVars { get; protected set; }
        public List<NetworkTransportConnection> serverConnections { get; protected set; }
        public NetworkTransportConnection clientConnection { get; protected set; }
        public int receivedBytesLastSecond { get; protected set; }

        public override bool dontDestroyOnLoad
        {
            get { return false; }
        }

        #endregion

        /// <summary>
        /// Polls ENet without blocking (timeout 0) and keeps servicing until no event is left, so
        /// all queued events are handled this frame. It then rolls the byte counter and, on a
        /// server, drops idle connections.
        /// </summary>
        protected void Update()
        {
            if (_host == null)
            {
                return;
            }

            Event netEvent;
            _host.Service(0, out netEvent);

            while (netEvent.Type != EventType.None)
            {
                switch (netEvent.Type)
                {
                    case EventType.Connect: // Someone Has Connected, Let Them Know We're Listening
                        if (isServer)
                        {
                            ConnectServer(netEvent.Peer);
                        }
                        else
                        {
                            ConnectClient();
                        }
                        break;
				    case EventType.Disconnect:
                        Debug.Log("Disconnect");
					    // Someone Has Disconnected, Let Us Know
                        if (isServer)
                        {
                            DisconnectServer(netEvent.Peer); 
                        }
                        else
                        {
                            DisconnectClient();
                        }
					    break;
				    // On a server, a timed-out peer is handled like a disconnect. A client first
				    // redials through DNS, then through IPv6, each at most once and only when
				    // configured; when both are used up the connection is reported as timed out.
				    case EventType.Timeout:
                        if (isServer)
                        {
                            DisconnectServer(netEvent.Peer); 
                        }
                        else if (!string.IsNullOrEmpty(configuration.dns) && !_triedDNS)
                        {
                            _triedDNS = true;
                            Address address = new Address();
                            address.SetHost(configuration.dns);
                            address.Port = (ushort)configuration.port;
                            _clientPeer = _host.Connect(address);
                        }
                        else if (!string.IsNullOrEmpty(configuration.ipV6) && !_triedIPV6)
                        {
                            _triedIPV6 = true;
                            Address address = new Address();
                            address.SetHost(configuration.ipV6);
                            address.Port = (ushort)configuration.port;
                            _clientPeer = _host.Connect(address);
                        }
                        else
                        {
                            DisconnectClient("Connection Timed Out");
                        }
                        break;
                    case EventType.Receive:
                        // Packets larger than the 4096-byte read buffer are discarded rather than
                        // truncated.
                        if (netEvent.Packet.Length > _readBuffer.Length)
                        {
                            Debug.LogWarning("Dropping packet larger than read buffer: " + netEvent.Packet.Length);
                            netEvent.Packet.Dispose();
                            break;
                        }

                        netEvent.Packet.CopyTo(_readBuffer);
                        // Counted only for packets that fit the buffer, tickets included.
                        _receivedBytes += netEvent.Packet.Length;

                        NetworkTransportConnection connection;

                        if (isServer)
                        {
                            // If we can't find it we need to read it's connection ticket and add it.
                            if (!_idSortedServerConnections.TryGetValue(netEvent.Peer.ID, out connection))
                            {
                                // An unknown peer's packet is its connection ticket. The method
                                // returns instead of breaking, so the packet never reaches
                                // ReadMessage and any further queued events are serviced on the
                                // next frame.
                                ReadConnectionTicket(netEvent.Peer, netEvent.Packet.Length);
                                return;
                            }
                        }
                        else
                        {
                            connection = clientConnection;
                        }

                        // ReadMessage decodes the bytes copied into _readBuffer above.
                        ReadMessage(connection);
                        netEvent.Packet.Dispose();
                        break;
                }

                _host.Service(0, out netEvent);
            }

            // The bytes received are counted over each second of play.
            if (Time.time >= _receivedBytesSecondEnd)
            {
                // Example: if the window ends at 10.0 and this frame runs at 10.02, the bytes
                // since the last roll become receivedBytesLastSecond and the next window ends at
                // 11.02.
                receivedBytesLastSecond = _receivedBytes;
                _receivedBytes = 0;
                _receivedBytesSecondEnd = Time.time + 1f;
            }
            
            if (isServer)
            {
                // Connections silent for more than 180 seconds of Time.time are collected first
                // and disconnected afterwards, because Disconnect removes entries from
                // serverConnections and would shift this loop's indices.
                for (int i = 0; i < serverConnections.Count; i++)
                {
                    if (Time.time - serverConnections[i].lastMessageReceivedTime > 180f)
                    {
                        _removedServerConnections.Add(serverConnections[i]);
                    }
                }

                if (_removedServerConnections.Count > 0)
                {
                    for (int i = 0; i < _removedServerConnections.Count; i++)
                    {
                        Disconnect(_removedServerConnections[i], "No Messages Received In 90 Seconds");
                    }

                    _removedServerConnections.Clear();
                }
            }
        }

        /// <summary>
        /// A client closes its peer with a graceful disconnect. A server drops each connection,
        /// walking backwards because Disconnect removes from serverConnections. Flush pushes out
        /// queued packets before the host is disposed.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (_host != null)
            {
                if (!isServer)
                {
                    _clientPeer.Disconnect(0);
                }
                else
                {
                    for (int i = serverConnections.Count - 1; i >= 0; i--)
                    {
                        Disconnect(serverConnections[i], "");
                    }
                }

                _host.Flush();
                _host.Dispose();
                _host = null;
            }
        }

        /// <summary>
        /// Runs once; later calls return at once. configuration must be set beforehand, because
        /// PopulateMessageInfo uses isServer to choose message directions and the host setup reads
        /// the state, address and port.
        /// </summary>
        public void Initialize(int maxConnections, NetworkTransportManagerServerVars serverVars)
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;
            this.serverVars = serverVars;

            // The read buffer size bounds the largest incoming packet Update accepts, and the
            // writer can only fill the write buffer.
            _writeBuffer = new byte[4096];
            _readBuffer = new byte[4096];
            _writer = new BitWriter(_writeBuffer);
            _reader = new BitReader(_readBuffer);
            _messageInfo = new Dictionary<Type, Internal.NetworkTransportMessageInfo>();
            PopulateMessageInfo();

            _host = new Host();
            
            // A pure Client creates an unbound host and dials the IPv4 address. Server and Host
            // bind the configured port with room for maxConnections peers.
            if (configuration.state == NetworkTransportManagerState.Client)
            {
                _host.Create();

                Address address = new Address();
                address.SetHost(configuration.ipV4);
                address.Port = (ushort)configuration.port;
                _clientPeer = _host.Connect(address);
            }
            else
            {
                serverConnections = new List<NetworkTransportConnection>(maxConnections);
                _idSortedServerConnections = new Dictionary<uint, NetworkTransportConnection>();
                _removedServerConnectionIds = new HashSet<long>();
                _pendingTicketIds = new HashSet<long>();
                _removedServerConnections = new List<NetworkTransportConnection>(10);

                Address address = new Address();
                address.Port = (ushort)configuration.port;
                _host.Create(address, maxConnections);
            }
            
            // ENet treats these incoming and outgoing limits as bytes per second.
            _host.SetBandwidthLimit(1000000, 1000000);

            // Created after PopulateMessageInfo, so _messageInfo already exists; its callback
            // raises onClientConnected on the client.
            _acknowledgeConnectionMessage = new NetworkTransportManagerAcknowledgeConnectionMessage(
                OnAcknowledgeConnectionMessageReceived);

            // Messages constructed before Initialize got a null info from RegisterMessage; they
            // are registered now and their info filled in.
            for (int i = 0; i < _pendingMessages.Count; i++)
            {
                _pendingMessages[i].info = RegisterMessage(_pendingMessages[i]);
            }
            _pendingMessages.Clear();
        }

        /// <summary>
        /// Flushes and disposes the host. A client then gets onClientDisconnected with a null
        /// reason; isServer still works because it reads the configured state, not the host.
        /// </summary>
        public void Stop()
        {
            if (_host != null)
            {
                _host.Flush();
                _host.Dispose();
                _host = null;

                if (!isServer)
                {
                    DisconnectClient();
                }
            }
        }
        
        /// <summary>
        /// Drops the peer immediately, with no graceful handshake, then removes its server-side
        /// bookkeeping. A client drops its server (callers on a client may pass no connection).
        /// </summary>
        public void Disconnect(NetworkTransportConnection connection, string reason)
        {
            if (_host != null && !isServer)
            {
                _clientPeer.DisconnectNow(0);
                DisconnectClient(reason);
            }
            else if (_host != null)
            {
                connection.peer.DisconnectNow(0);
                DisconnectServer(connection.peer);
            }
        }

        /// <summary>
        /// Returns null for types that have no attribute-built info. Write-side messages are not
        /// stored; read-side ones fill their id slot, and only the first registration per id is
        /// kept. Messages built before Initialize are registered at its end.
        /// </summary>
        public Internal.NetworkTransportMessageInfo RegisterMessage(Internal.NetworkTransportMessage message)
        {
            // _messageInfo is only created in Initialize, so while it is null, registration has to
            // wait.
            if (_messageInfo == null)
            {
                _pendingMessages.Add(message);
                return null;
            }

            Internal.NetworkTransportMessageInfo info;
            if (!_messageInfo.TryGetValue(message.GetType(), out info))
            {
                Debug.LogWarning("No Info Found For Message: " + message.GetType());
                return null;
            }

            // Write-side messages only need their info, meaning the id and delivery type, in order
            // to be sent.
            if (info.writeMessage)
            {
                return info;
            }
            // _receivedMessages has one slot per read id assigned in PopulateMessageInfo, so
            // info.id is within range.
            if (_receivedMessages[info.id] != null)
            {
                Debug.LogWarning("Attempting to add duplicate message: " + message.GetType());
                return info;
            }
            
            _receivedMessages[info.id] = message;
            return info;
        }

        /// <summary>
        /// Writes the message into the shared write buffer and sends the used bytes to the
        /// connection's peer on channel 0. Invalid messages and a null connection are ignored.
        /// </summary>
        public void SendMessage(Internal.NetworkTransportMessage message, NetworkTransportConnection connection)
        {
            if (!message.valid)
            {
                return;
            }
            if (connection == null)
            {
                return;
            }
            
            WriteMessage(message, connection);

            Packet packet = new Packet();
            // ReliableSequenced maps to ENet's reliable flag. Every other delivery type goes
            // unsequenced, so it may be lost or arrive out of order.
            packet.Create(_writeBuffer, _writer.byteCount,
                message.info.deliveryType == NetworkDeliveryType.ReliableSequenced
                    ? PacketFlags.Reliable
                    : PacketFlags.Unsequenced);

            connection.peer.Send(0, ref packet);
        }

        protected virtual void ConnectServer(Peer peer)
        {
            // Server-side peers get a 60-second maximum timeout, longer than the 5-second maximum
            // a client sets on its own peer.
            peer.ConfigureThrottle(5000, 32, 0);
            peer.Timeout(32, 5000, 60000);
            // A reused slot drops the mark of its last peer, unless that peer's ticket is still
            // being checked.
            if (!_pendingTicketIds.Contains(peer.ID))
            {
                _removedServerConnectionIds.Remove(peer.ID);
            }

            // With localHost the ticket step is skipped and the connection is made at once, with a
            // null user id and the default display name.
            if (configuration.localHost)
            {
                CreateConnectionServer(peer);
            }
        }

        /// <summary>
        /// Runs when the client's ENet connect completes. The connection exists from here, but
        /// onClientConnected is raised only when the server's acknowledge message arrives.
        /// </summary>
        protected virtual void ConnectClient()
        {
            _triedDNS = true;
            _triedIPV6 = true;
            _clientPeer.Timeout(32, 5000, 5000);
            _clientPeer.ConfigureThrottle(5000, 32, 0);

            clientConnection = new NetworkTransportConnection(_clientPeer, null, null);

            // When a ticket is configured it is the first packet sent, and the server reads it as
            // the ticket because this peer has no connection there yet.
            if (configuration.hasTicket)
            {
                SendConnectionTicket();
            }
        }

        protected virtual void DisconnectServer(Peer peer, string error = null)
        {
            NetworkTransportConnection connection;

            // A peer still waiting on its ticket has no connection. Its ID is marked so that the
            // pending ticket callback discards the result.
            if (!_idSortedServerConnections.TryGetValue(peer.ID, out connection))
            {
                Debug.LogWarning("Can Not Disconnect, no connection for id: " + peer.ID);
                _removedServerConnectionIds.Add(peer.ID);
                return;
            }

            _idSortedServerConnections.Remove(peer.ID);
            serverConnections.Remove(connection);

            // Releases the backend player; for localHost connections userId is null.
            BackendServerAPI.RemovePlayer(connection.userId);

            if (onConnectionDestroyedServer != null)
            {
                onConnectionDestroyedServer(connection, error);
            }
        }

        protected virtual void DisconnectClient(string error = null)
        {
            clientConnection = null;

            if (onClientDisconnected != null)
            {
                onClientDisconnected(error);
            }
        }

        /// <summary>
        /// Layout: the sender's write id in _sentMessageIdBits, unsigned, then the message's own
        /// data. The receiver reads the prefix with its _receivedMessageIdBits, which match because
        /// both sides count the same message types.
        /// </summary>
        protected void WriteMessage(Internal.NetworkTransportMessage message, NetworkTransportConnection connection)
        {
            _writer.Clear();
            _writer.Write(message.info.id, _sentMessageIdBits, false);
            message.OnDataSent(_writer, connection);
        }

        /// <summary>
        /// Reads from the start of _readBuffer, where Update copied the packet.
        /// </summary>
        protected void ReadMessage(NetworkTransportConnection connection)
        {
            _reader.Clear();
            int messageId = _reader.ReadInt(_receivedMessageIdBits, false);
            // An id outside the handler table disconnects the sender.
            if (messageId < 0 || messageId >= _receivedMessages.Length)
            {
                Disconnect(connection, "Bad Message Read");
                return;
            }

            Internal.NetworkTransportMessage message = _receivedMessages[messageId];
            // Ids with no registered handler are ignored and do not refresh
            // lastMessageReceivedTime.
            if (message == null)
            {
                return;
            }

            message.OnDataReceived(_reader, connection);
            // Only handled messages keep a server connection from the 180-second idle drop in
            // Update.
            connection.lastMessageReceivedTime = Time.time;
        }

        /// <summary>
        /// Both ends run this over the same assembly and sort the types by name, so each side
        /// numbers the same message types in the same order without exchanging a table.
        /// </summary>
        protected void PopulateMessageInfo()
        {
            Type[] types = Assembly.GetExecutingAssembly().GetTypes();
            Type networkMessageType = typeof(Internal.NetworkTransportMessage);
            Type attributeType = typeof(NetworkTransportMessageAttribute);
            Type ioAttributeType = typeof(Internal.NetworkTransportMessageIOTypeAttribute);
            List<Type> messageTypes = new List<Type>(types.Length);
            for (int i = 0; i < types.Length; i++)
            {
                // IsSubclassOf includes indirect subclasses and excludes NetworkTransportMessage
                // itself.
                if (types[i].IsSubclassOf(networkMessageType))
                {
                    messageTypes.Add(types[i]);
                }
            }

            messageTypes.Sort(CompareTypes);

            int writeMessageId = 0;
            int readMessageId = 0;
            for (int i = 0; i < messageTypes.Count; i++)
            {
                NetworkTransportMessageAttribute attribute =
                    Attribute.GetCustomAttribute(messageTypes[i], attributeType) as NetworkTransportMessageAttribute;

                // Types lacking either the message attribute or the IO-type attribute get no info,
                // so RegisterMessage warns for them and returns null.
                if (attribute != null)
                {
                    Internal.NetworkTransportMessageIOTypeAttribute ioAttribute =
                        Attribute.GetCustomAttribute(messageTypes[i], ioAttributeType) as
                            Internal.NetworkTransportMessageIOTypeAttribute;

                    if (ioAttribute != null)
                    {
                        Internal.NetworkTransportMessageState messageState;

                        // WriteClientReadServer messages are read by a server, Host included, and
                        // written by a client; every other IO type runs the opposite way.
                        if (isServer)
                        {
                            messageState = ioAttribute.type == Internal.NetworkTransportMessageIOType.WriteClientReadServer
                                ? Internal.NetworkTransportMessageState.Read
                                : Internal.NetworkTransportMessageState.Write;
                        }
                        else
                        {
                            messageState = ioAttribute.type == Internal.NetworkTransportMessageIOType.WriteClientReadServer
                                ? Internal.NetworkTransportMessageState.Write
                                : Internal.NetworkTransportMessageState.Read;
                        }

                        int id;

                        // Example: with sorted types A and C marked WriteClientReadServer and B
                        // marked otherwise, the server reads A as 0 and C as 1 and writes B as 0.
                        // A client writes A as 0 and C as 1 and reads B as 0.
                        if (messageState == Internal.NetworkTransportMessageState.Write)
                        {
                            id = writeMessageId;
                            writeMessageId++;
                        }
                        else
                        {
                            id = readMessageId;
                            readMessageId++;
                        }

                        _messageInfo.Add(messageTypes[i],
                            new Internal.NetworkTransportMessageInfo(messageTypes[i], messageState,
                                attribute.deliveryType, id));
                    }
                }
            }

            // Read ids index the handler table, and the id widths come from the final write and
            // read counts.
            _receivedMessages = new Internal.NetworkTransportMessage[readMessageId];
            _sentMessageIdBits = BitUtilities.GetBitsForValue(writeMessageId);
            _receivedMessageIdBits = BitUtilities.GetBitsForValue(readMessageId);
        }

        /// <summary>
        /// On the client, send the stored connection ticket
        /// </summary>
        protected void SendConnectionTicket()
        {
            if (_host == null)
            {
                return;
            }

            // The ticket goes as ASCII in a reliable packet on channel 0; the server decodes the
            // whole packet as ASCII.
            byte[] ticketBuffer = Encoding.ASCII.GetBytes(_configuration.ticket);
            Packet packet = new Packet();
            packet.Create(ticketBuffer, PacketFlags.Reliable);
            _clientPeer.Send(0, ref packet);
        }

        /// <summary>
        /// On the server, find the last received data and see if it's valid in the backend.
        /// </summary>
        /// <param name="peer"></param>
        /// <param name="receivedBufferSize"></param>
        protected void ReadConnectionTicket(Peer peer, int receivedBufferSize)
        {
            // receivedBufferSize is this packet's length, so only its bytes are decoded and not
            // leftovers in _readBuffer.
            string ticket = Encoding.ASCII.GetString(_readBuffer, 0, receivedBufferSize);
            Action<BackendPlatform.ServerModels.AddPlayerResult> callback =
                (result) =>
                {
                    // The callback may run after the peer has left. If DisconnectServer marked
                    // this ID meanwhile, the mark is consumed, a valid backend player is released
                    // and no connection is made. Example: peer 3 sends a ticket and drops;
                    // DisconnectServer adds 3, then the callback removes 3 and releases the
                    // player.
                    _pendingTicketIds.Remove(peer.ID);
                    if (_removedServerConnectionIds.Contains(peer.ID))
                    {
                        _removedServerConnectionIds.Remove(peer.ID);
                        if (result.validPlayer)
                        {
                            BackendServerAPI.RemovePlayer(result.playerId);
                        }

                        return;
                    }

                    if (!result.validPlayer)
                    {
                        // A rejected ticket gets a graceful ENet disconnect.
                        peer.Disconnect(0);
                        return;
                    }

                    CreateConnectionServer(peer, result.playerId, result.displayName);
                };

            // Marked pending before the backend call, so a reconnect that reuses this ID keeps its
            // removal mark in ConnectServer.
            _pendingTicketIds.Add(peer.ID);
            BackendServerAPI.AddPlayer(ticket, callback);
        }

        /// <summary>
        /// Dictionary.Add throws if the peer ID already has a connection. Listeners see the new
        /// connection before the acknowledge message is sent to it.
        /// </summary>
        protected NetworkTransportConnection CreateConnectionServer(Peer peer, string userId = null,
            string displayName = "Player")
        {
            NetworkTransportConnection connection = new NetworkTransportConnection(peer, userId, displayName);
            _idSortedServerConnections.Add(peer.ID, connection);
            serverConnections.Add(connection);

            if (onConnectionCreatedServer != null)
            {
                onConnectionCreatedServer(connection);
            }

            _acknowledgeConnectionMessage.Send(connection);
            return connection;
        }

        /// <summary>
        /// Raised on the client only when the server acknowledges the connection, which happens
        /// after any ticket was accepted.
        /// </summary>
        protected void OnAcknowledgeConnectionMessageReceived(NetworkTransportManagerAcknowledgeConnectionMessage message)
        {
            if (onClientConnected != null)
            {
                onClientConnected();
            }
        }

        /// <summary>
        /// string.Compare on short type names is culture-sensitive and ignores namespaces.
        /// </summary>
        protected int CompareTypes(Type type0, Type type1)
        {
            return string.Compare(type0.Name, type1.Name);
        }
    }
}

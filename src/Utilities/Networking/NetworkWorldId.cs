/*
 * Gives each networked world object an index-based id and runs the per-frame exchange of those ids
 * between a server and its clients. A private manager, built by OnNetworkWorldCreated and driven
 * by the static update hooks, owns several things: a fixed-size table from index to id, the
 * registered factories and visibilities, and one info record per server connection. On each server
 * late update, every visibility reports which ids a connection sees; the server then sends add and
 * remove messages for changes, followed by reliable and unreliable update messages carrying each
 * visible id's queued handler messages. On a client, the queued messages of locally owned ids are
 * sent back instead. Ids travel as a 12-bit index and are created and removed through factory
 * subclasses, so sender and receiver must register the same factories and handlers in the same
 * order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Utilities;
using Utilities.Networking;
using Debug = UnityEngine.Debug;

namespace Utilities.Networking
{
    /// <summary>
    /// Per-object record holding the table index, the authority and ownership flags, and three
    /// handler collections. The collection used for writing or reading is picked from
    /// localAuthority, localOwner and the peer connection. Instances are made only by the nested
    /// object base classes, because the constructor is private.
    /// </summary>
    public class NetworkWorldId
    {
        #region Private Members

        /// <summary>
        /// The object this id was created for; state, removal data, factory and visibility are all
        /// reached through it.
        /// </summary>
        private INetworkWorldObjectInternal _networkObject;
        /// <summary>
        /// Slot in the manager's table, or -1 while the id is not registered; it is also the value
        /// the wire carries and what NetworkWorldIdComparer compares.
        /// </summary>
        private int _index;
        /// <summary>
        /// Created once per id and reused, so joining and leaving the manager's active list
        /// allocates nothing and takes constant time.
        /// </summary>
        private LinkedListNode<NetworkWorldId> _activeListNode;
        /// <summary>
        /// Handlers for messages a client writes and the authority reads.
        /// </summary>
        private NetworkWorldIdMessageHandlerCollection _localAuthorityMessageHandlers;
        /// <summary>
        /// Handlers for messages the authority writes to the owning connection, and that a client
        /// reads while it owns the id.
        /// </summary>
        private NetworkWorldIdMessageHandlerCollection _remoteAuthorityLocalOwnerMessageHandlers;
        /// <summary>
        /// Handlers for messages the authority writes to every non-owning connection, and that a
        /// client reads while it does not own the id.
        /// </summary>
        private NetworkWorldIdMessageHandlerCollection _remoteAuthorityRemoteOwnerMessageHandlers;
        /// <summary>
        /// On the server, null means no connection owns the id; on a client, it is set by the
        /// factory from the ownership bit the server sent.
        /// </summary>
        private NetworkTransportConnection _owner;
        /// <summary>
        /// True when the local transport is not in Client state; fixed at construction.
        /// </summary>
        private bool _localAuthority;
        /// <summary>
        /// Kept in step with the owner by the owner setter.
        /// </summary>
        private bool _localOwner;

        /// <summary>
        /// Single shared state behind the static API. It holds the index table, the active list
        /// walked each frame, factories and visibilities in registration order, the deferred
        /// removal queue, and per-connection info keyed by connection id. One instance lives
        /// between OnNetworkWorldCreated and OnNetworkWorldDestroyed.
        /// </summary>
        private class NetworkWorldIdManager
        {
            #region Methods

            /// <summary>
            /// All tables are sized to NetworkWorld.instance.maxDynamicObjects, so the world must
            /// exist first. Message objects are created once and reused for every send, and the
            /// three ping messages get callbacks into this manager. The connection event
            /// subscriptions made here are undone in OnNetworkWorldDestroyed.
            /// </summary>
            public NetworkWorldIdManager(NetworkWorldCenterProviderInternal centerProvider)
            {
                _centerProvider = centerProvider;
                _activeNetworkWorldMonoBehaviours = new LinkedList<NetworkWorldId>();
                _sortedNetworkWorldMonoBehaviours = new NetworkWorldId[NetworkWorld.instance.maxDynamicObjects];
                _factories = new List<NetworkWorldObjectFactory>();
                _visibilities = new List<NetworkWorldObjectVisibility>();
                _indexProvider = new UniqueIndexProvider(NetworkWorld.instance.maxDynamicObjects);
                _removedMonoBehaviours = new FiniteList<NetworkWorldId>(NetworkWorld.instance.maxDynamicObjects);
                _visibleConnectionMonoBehaviours = new HashSet<NetworkWorldId>(new NetworkWorldIdComparer());
                _connectionInfo = new Recycling.ObjectRecycler<NetworkWorldConnectionInfo>();
                _sortedConnectionInfo = new Dictionary<int, NetworkWorldConnectionInfo>();
                _timeSinceServerClientTimeUpdated = new Stopwatch();
                _addVisibleObjectsMessage = new NetworkWorldAddVisibleIdsMessage();
                _removeVisibleObjectsMessage = new NetworkWorldRemoveVisibleIdsMessage();
                _reliableUpdateMessage = new NetworkWorldReliableUpdateMessage();
                _unreliableUpdateMessage = new NetworkWorldUnreliableUpdateMessage();
                _updateOwnedObjectMessage = new NetworkedWorldUpdateOwnedObjectMessage();
                _pingClientRequestMessage = new NetworkWorldPingClientRequestMessage(OnPingClientRequestMessageReceived);
                _pingClientResponseMessage = new NetworkWorldPingClientResponseMessage(OnPingClientResponseMessageReceived);
                _updateClientServerTimeMessage = new NetworkWorldUpdateClientServerTimeMessage(OnUpdateClientServerTimeMessageReceived);
                NetworkTransportManager.onConnectionCreatedServer += AddConnection;
                NetworkTransportManager.onConnectionDestroyedServer += RemoveConnection;
            }
            /// <summary>
            /// The provider is only used through GetPositionForConnection, which the center
            /// provider calls, so it must be set before that happens.
            /// </summary>
            public void SetPositionProvider(INetworkWorldPositionProvider positionProvider)
            {
                _positionProvider = positionProvider;
            }
            /// <summary>
            /// A null id is written as index -1, which the index overload encodes as 0.
            /// </summary>
            public void SerializeNetworkWorldIdIndex(BitWriter writer, NetworkWorldId id)
            {
                if (id == null)
                {
                    SerializeNetworkWorldIdIndex(writer, -1);
                    return;
                }
                SerializeNetworkWorldIdIndex(writer, id._index);
            }
            /// <summary>
            /// Writes index + 1 as an unsigned 12-bit value so that 0 can mean none. For example,
            /// index 5 goes out as 6, while a negative or past-the-table index is first turned into
            /// -1 and goes out as 0. Twelve bits hold 0 to 4095, so indices up to 4094 round-trip.
            /// </summary>
            public void SerializeNetworkWorldIdIndex(BitWriter writer, int index)
            {
                if (index < 0 || index >= _sortedNetworkWorldMonoBehaviours.Length)
                {
                    index = -1;
                }
                writer.Write((index + 1), 12, false);
            }
            /// <summary>
            /// Inverse of the writer: a read 6 gives 5 and a read 0 gives -1. The result is not
            /// range-checked here; GetMonoBehaviourWithIndex does that.
            /// </summary>
            public int DeserializeNetworkWorldIdIndex(BitReader reader)
            {
                int index = (reader.ReadInt(12, false) - 1);
                return index;
            }
            /// <summary>
            /// A reference carries only the index, so the receiver must already hold an id at that
            /// slot, or the reference resolves to null.
            /// </summary>
            public void SerializeNetworkWorldIdReference(BitWriter writer, NetworkWorldId id)
            {
                SerializeNetworkWorldIdIndex(writer, id);
            }
            public NetworkWorldId DeserializeNetworkWorldIdReference(BitReader reader)
            {
                int index = DeserializeNetworkWorldIdIndex(reader);
                NetworkWorldId monoBehaviour = GetMonoBehaviourWithIndex(index);
                return monoBehaviour;
            }
            /// <summary>
            /// Writes the header an add message sends before the object's state. First comes the
            /// factory's index, but only when more than one factory exists, in as many bits as
            /// BitUtilities.GetBitsForValue gives for the highest index. Then one bit says whether
            /// this connection owns the id, followed by whatever the factory writes. With a single
            /// factory, no bits are spent on the index.
            /// </summary>
            public void SerializeNetworkWorldId(BitWriter writer, NetworkWorldId id, NetworkTransportConnection connection)
            {
                if(_factories.Count > 1)
                {
                    writer.Write(id.factory.index, BitUtilities.GetBitsForValue(_factories.Count - 1), false);
                }
                writer.Write(id.owner == connection);
                id.factory.SerializeNetworkWorldMonoBehaviour(writer, id);
            }
            /// <summary>
            /// Mirrors SerializeNetworkWorldId, so the factory count and registration order must
            /// match the sender's. The ownership bit picks the owner handed to the factory: the
            /// client's own connection when set, otherwise null.
            /// </summary>
            public NetworkWorldId DeserializeNetworkWorldId(BitReader reader, float messageDelay)
            {
                int factoryIndex;
                if(_factories.Count > 1)
                {
                    factoryIndex = reader.ReadInt(BitUtilities.GetBitsForValue(_factories.Count - 1), false);
                } else
                {
                    factoryIndex = 0;
                }
                bool remoteAuthorityLocalOwner = reader.ReadBool();
                return _factories[factoryIndex].DeserializeNetworkWorldMonoBehaviour(reader, remoteAuthorityLocalOwner ? NetworkTransportManager.instance.clientConnection : null, messageDelay);
            }
            /// <summary>
            /// Runs on the server when a connection is created. A recycled info record is bound to
            /// the connection, the center provider is told, and the record is filed by connection
            /// id; Dictionary.Add throws if the same id is added twice.
            /// </summary>
            public void AddConnection(NetworkTransportConnection connection)
            {
                NetworkWorldConnectionInfo connectionInfo = _connectionInfo.ActivateObject();
                connectionInfo.connection = connection;
                _centerProvider.AddConnection(connection);
                _sortedConnectionInfo.Add(connection.id, connectionInfo);
            }
            /// <summary>
            /// Runs on the server when a connection is destroyed. Every id the connection owned has
            /// its owner cleared, which on the server makes it locally owned again; then the record
            /// is dropped and handed back to the recycler. The center provider is told in both
            /// branches, even when no record was found.
            /// </summary>
            public void RemoveConnection(NetworkTransportConnection connection, string error)
            {
                NetworkWorldConnectionInfo connectionInfo;
                if (!_sortedConnectionInfo.TryGetValue(connection.id, out connectionInfo))
                {
                    Debug.Log("No Connection Info For Connection: " + connection.id);
                    Debug.Log(_connectionInfo.activeObjects);
                }
                else
                {
                    foreach (int index in connectionInfo.ownedObjectIndices)
                    {
                        _sortedNetworkWorldMonoBehaviours[index].owner = null;
                    }
                    _sortedConnectionInfo.Remove(connection.id);
                    _connectionInfo.DeactivateObject(connectionInfo);
                }
                _centerProvider.RemoveConnection(connection);
            }
            /// <summary>
            /// The factory's index is its position in registration order and is what goes on the
            /// wire, so both peers must create their factories in the same order.
            /// </summary>
            public void AddFactory(NetworkWorldObjectFactory factory)
            {
                factory.index = _factories.Count;
                _factories.Add(factory);
            }
            public void AddVisibility(NetworkWorldObjectVisibility visibility)
            {
                _visibilities.Add(visibility);
            }
            /// <summary>
            /// Server-side add: takes a free index from the index provider, then sets the owner. A
            /// non-null owner on the server also gets the index recorded in its connection info, so
            /// RemoveConnection can clear ownership later; that dictionary lookup throws if the
            /// connection was never added.
            /// </summary>
            public void AddMonoBehaviour(NetworkWorldId monoBehaviour, NetworkTransportConnection connection)
            {
                AddMonoBehaviour(monoBehaviour, _indexProvider.GetNextIndex());
                monoBehaviour.owner = connection;
                if (NetworkTransportManager.instance.isServer && connection != null)
                {
                    _sortedConnectionInfo[connection.id].ownedObjectIndices.Add(monoBehaviour._index);
                }
            }
            /// <summary>
            /// Stores the id at a given slot, as a client does with the index the server sent.
            /// Out-of-range indices are logged and the id stays unregistered. Nothing checks
            /// whether the slot already holds another id.
            /// </summary>
            public void AddMonoBehaviour(NetworkWorldId monoBehaviour, int index)
            {
                if(index < 0 || index >= _sortedNetworkWorldMonoBehaviours.Length)
                {
                    Debug.LogError("Bad Index For MonoBehaviour: " + monoBehaviour.networkObject + ": " + index);
                    return;
                }
                monoBehaviour._index = index;
                _sortedNetworkWorldMonoBehaviours[index] = monoBehaviour;
            }
            /// <summary>
            /// Handed to the factory together with the delay read from the remove message.
            /// </summary>
            public void ScheduleMonoBehaviourRemoval(NetworkWorldId monoBehaviour, float messageDelay)
            {
                monoBehaviour.factory.ScheduleMonoBehaviourRemoval(monoBehaviour, messageDelay);
            }
            /// <summary>
            /// Only marks and queues the id; the slot and index are freed later by
            /// RemoveMonoBehaviourImmediate, at the end of ServerSendNetworkMessages. An id already
            /// marked, or never given an index, is logged and left alone, so calling this twice
            /// queues the id once.
            /// </summary>
            public void RemoveMonoBehaviour(NetworkWorldId monoBehaviour)
            {           
                if(monoBehaviour.removed || monoBehaviour._index < 0)
                {
                    Debug.Log("MonoBehaviour Already Removed: " + monoBehaviour.networkObject + ": " + monoBehaviour.removed + ": " + monoBehaviour._index);
                    return;
                }
                _removedMonoBehaviours.Add(monoBehaviour);
                monoBehaviour.removed = true;
            }
            /// <summary>
            /// Frees the index and slot, drops the id from its owner's list on the server, then
            /// lets the factory remove it while _index is still set. Resetting _index to -1 and
            /// removed to false last leaves the id ready to be added again.
            /// </summary>
            public void RemoveMonoBehaviourImmediate(NetworkWorldId monoBehaviour)
            {
                _indexProvider.ReleaseIndex(monoBehaviour._index);
                _sortedNetworkWorldMonoBehaviours[monoBehaviour._index] = null;
                if (NetworkTransportManager.instance.isServer && monoBehaviour.owner != null)
                {
                    _sortedConnectionInfo[monoBehaviour.owner.id].ownedObjectIndices.Remove(monoBehaviour._index);
                    monoBehaviour.owner = null;
                }
                monoBehaviour.factory.RemoveMonoBehaviour(monoBehaviour);
                monoBehaviour._index = -1;
                monoBehaviour.removed = false;
            }
            /// <summary>
            /// Adds the id's own node; LinkedList.AddLast throws if that node already belongs to a
            /// list, so activating twice without deactivating fails.
            /// </summary>
            public void ActivateNetworkWorldMonoBehaviour(NetworkWorldId monoBehaviour)
            {
                _activeNetworkWorldMonoBehaviours.AddLast(monoBehaviour._activeListNode);
            }
            /// <summary>
            /// Checking the node's list turns a second deactivate, or one without a prior activate,
            /// into a logged no-op instead of a LinkedList exception.
            /// </summary>
            public void DeactivateNetworkWorldMonoBehaviour(NetworkWorldId monoBehaviour)
            {
                if(monoBehaviour._activeListNode.List != _activeNetworkWorldMonoBehaviours)
                {
                    Debug.LogWarning("Id is not in active list: " + monoBehaviour.networkObject);
                    return;
                }
                _activeNetworkWorldMonoBehaviours.Remove(monoBehaviour._activeListNode);
            }
            /// <summary>
            /// Returns null for -1 (the encoded none), for any out-of-range index, and for empty
            /// slots.
            /// </summary>
            public NetworkWorldId GetMonoBehaviourWithIndex(int index)
            {
                if (index < 0 || index >= _sortedNetworkWorldMonoBehaviours.Length)
                {
                    return null;
                }
                return _sortedNetworkWorldMonoBehaviours[index];
            }
            /// <summary>
            /// Called each frame on clients only; each active id replays the handlers of the
            /// collection it reads from.
            /// </summary>
            public void ReplayMessages()
            {
                for (LinkedListNode<NetworkWorldId> idNode = _activeNetworkWorldMonoBehaviours.First; idNode != null; idNode = idNode.Next)
                {
                    idNode.Value.ReplayMessages();
                }
            }
            /// <summary>
            /// Any state other than Client, such as a server or host, takes the server path.
            /// </summary>
            public void SendNetworkMessages()
            {
                if (NetworkTransportManager.configuration.state != NetworkTransportManagerState.Client)
                {
                    ServerSendNetworkMessages();
                }
                else
                {
                    ClientSendNetworkMessages();
                }
            }
            public void WritePosition(BitWriter writer, NetworkTransportConnection connection, Vector2 position)
            {
                _centerProvider.WritePosition(writer, connection, position);
            }
            public Vector2 ReadPosition(BitReader reader)
            {
                return _centerProvider.ReadPosition(reader);
            }
            public void WriteCenterProviderState(BitWriter writer, NetworkTransportConnection connection)
            {
                _centerProvider.WriteState(writer, connection);
            }
            public void WritePreviousCenterProviderState(BitWriter writer, NetworkTransportConnection connection)
            {
                _centerProvider.WritePreviousState(writer, connection);
            }
            public bool ReadAndSetCenterProviderState(BitReader reader)
            {
                return _centerProvider.ReadAndSetState(reader);
            }
            public void ClearCenterProviderState()
            {
                _centerProvider.ClearState();
            }
            public void WriteMessageDelay(BitWriter writer, NetworkTransportConnection connection)
            {
                connection.WriteRemoteDelay(writer);
            }
            /// <summary>
            /// Scales the connection's remote delay by 0.001, so a read value of 250 becomes 0.25.
            /// This is the messageDelay handed on to factories and handlers.
            /// </summary>
            public float ReadMessageDelay(BitReader reader, NetworkTransportConnection connection)
            {
                return connection.ReadRemoteDelay(reader) * .001f;
            }
            /// <summary>
            /// Uses the provider given to SetPositionProvider.
            /// </summary>
            public Vector2 GetPositionForConnection(NetworkTransportConnection connection)
            {
                return _positionProvider.GetPositionForConnection(connection);
            }
            public Vector2 GetConnectionCenter(NetworkTransportConnection connection)
            {
                return _centerProvider.GetConnectionCenter(connection);
            }
            /// <summary>
            /// Debug dump of occupied slots; an id whose stored _index differs from its slot is
            /// reported as a mismatch.
            /// </summary>
            public void LogIds()
            {
                for (int i = 0; i < _sortedNetworkWorldMonoBehaviours.Length; i++)
                {
                    if (_sortedNetworkWorldMonoBehaviours[i] != null)
                    {
                        if(i != _sortedNetworkWorldMonoBehaviours[i]._index)
                        {
                            Debug.LogError("INDEX MISMATCH");
                        }
                        Debug.Log(i + ": " + _sortedNetworkWorldMonoBehaviours[i].networkObject + ": " + _sortedNetworkWorldMonoBehaviours[i]._index);
                    }
                }
            }

            /// <summary>
            /// Sends each connection its centre, the ids it stops and starts seeing, and the queued
            /// messages of the ids it sees. It then drops every queued outgoing message, and only
            /// then frees ids marked for removal. Removed ids stay valid until this point, so they
            /// can still be referenced this frame.
            /// </summary>
            protected void ServerSendNetworkMessages()
            {
                // Factories and visibilities update once per frame before any connection is
                // handled, so every connection is checked against the same refreshed state.
                for (int i = 0; i < _factories.Count; i++)
                {
                    _factories[i].OnManagerServerUpdate();
                }
                for (int i = 0; i < _visibilities.Count; i++)
                {
                    _visibilities[i].Refresh();
                }
                // One stopwatch serves every connection: it restarts when pings go out, and each
                // response's round trip is read from it. The first frame, with the stopwatch not
                // yet started, always pings. After that, pingUpdateInterval is multiplied by 1000
                // against elapsed milliseconds, so a value of 2 pings every 2000 ms.
                bool sendPing = !_timeSinceServerClientTimeUpdated.IsRunning ||
                    _timeSinceServerClientTimeUpdated.ElapsedMilliseconds >= NetworkWorld.instance.pingUpdateInterval * 1000;
                if (sendPing)
                {
                    _timeSinceServerClientTimeUpdated.Restart();
                }
                for (LinkedListNode<NetworkWorldConnectionInfo> infoNode = _connectionInfo.firstActiveNode; infoNode != null; infoNode = infoNode.Next)
                {
                    NetworkWorldConnectionInfo info = infoNode.Value;
                    if (sendPing)
                    {
                        _pingClientRequestMessage.Send(info.connection);
                    }
                    // The center is updated before the visibilities run, so they see this frame's
                    // center through GetPositionForConnection.
                    _centerProvider.UpdateConnectionCenter(info);
                    // The set is shared across connections and emptied for each one; visibilities
                    // fill it with every id the connection should see now, and append newly seen
                    // ids to addedIds.
                    _visibleConnectionMonoBehaviours.Clear();
                    for (int i = 0; i < _visibilities.Count; i++)
                    {
                        _visibilities[i].UpdateConnectionInfo(info, _addVisibleObjectsMessage.addedIds, _visibleConnectionMonoBehaviours);
                    }
                    // Ids no visibility reported this pass leave the connection before any update
                    // is sampled, so the client never gets updates for ids it has removed.
                    for (int i = info.visibility.visibleObjects - 1; i >= 0; i--)
                    {
                        // Walking backward keeps the not-yet-visited positions valid while entries
                        // are removed from info.visibility. Membership uses
                        // NetworkWorldIdComparer, so ids are matched by index.
                        if (!_visibleConnectionMonoBehaviours.Contains(info.visibility[i]))
                        {
                            _removeVisibleObjectsMessage.removedIds.Add(info.visibility[i]);
                            info.visibility.Remove(info.visibility[i]);
                        }
                    }
                    // Sent only when something left the connection; the list is cleared after Send
                    // so the next connection starts empty.
                    if (_removeVisibleObjectsMessage.removedIds.Count > 0)
                    {
                        _removeVisibleObjectsMessage.Send(info.connection);
                        _removeVisibleObjectsMessage.removedIds.Clear();
                    }
                    // Additions go out in parts of idsPerPart, each starting at partStart. For
                    // example, 70 added ids send three messages with partStart 0, 32 and 64, and
                    // the last one carries 6 ids. No add message is sent when nothing was added.
                    for (int i = 0; i < _addVisibleObjectsMessage.addedIds.Count; i += NetworkWorldAddVisibleIdsMessage.idsPerPart)
                    {
                        _addVisibleObjectsMessage.partStart = i;
                        _addVisibleObjectsMessage.Send(info.connection);
                    }
                    // Cleared here because the visibilities append to this same list for the next
                    // connection.
                    _addVisibleObjectsMessage.addedIds.Clear();
                    // Once the visibility changes are sent, each update message samples the ids
                    // now visible. It is sent only if at least one of them has queued messages of
                    // its delivery type for this connection.
                    _reliableUpdateMessage.SampleData(info);
                    if (_reliableUpdateMessage.shouldWriteData)
                    {
                        _reliableUpdateMessage.Send(info.connection);
                    }
                    // The unreliable message also carries the center provider state, but like the
                    // reliable one it is skipped when no visible id has unreliable messages
                    // queued.
                    _unreliableUpdateMessage.SampleData(info);
                    if (_unreliableUpdateMessage.shouldWriteData)
                    {
                        _unreliableUpdateMessage.Send(info.connection);
                    }
                }
                // Queued messages are cleared only after all connections have been served, so
                // every connection samples the same queues this frame.
                for (LinkedListNode<NetworkWorldId> idNode = _activeNetworkWorldMonoBehaviours.First; idNode != null; idNode = idNode.Next)
                {
                    idNode.Value.ClearQueuedMessages();
                }
                // RemoveMonoBehaviour refuses to queue an id twice, so each id here is freed once.
                for (int i = 0; i < _removedMonoBehaviours.Count; i++)
                {
                    RemoveMonoBehaviourImmediate(_removedMonoBehaviours[i]);
                }
                _removedMonoBehaviours.Clear();
            }
            /// <summary>
            /// The round trip runs from the server's ping request to the client's response; the
            /// client is told it and keeps it as its connection's ping.
            /// </summary>
            private void OnPingClientRequestMessageReceived(NetworkWorldPingClientRequestMessage message)
            {
                _pingClientResponseMessage.Send();
            }
            /// <summary>
            /// Runs on the server. The time since the last ping restart becomes this connection's
            /// ping; a response arriving 80 ms after the restart gives 80, which is sent back in a
            /// ushort.
            /// </summary>
            private void OnPingClientResponseMessageReceived(NetworkWorldPingClientResponseMessage message, NetworkTransportConnection connection)
            {
                connection.ping = (int)_timeSinceServerClientTimeUpdated.ElapsedMilliseconds;
                _updateClientServerTimeMessage.latency = (ushort)connection.ping;
                _updateClientServerTimeMessage.Send(connection);
            }
            /// <summary>
            /// Runs on the client: stores the server-measured round trip on the client's own
            /// connection.
            /// </summary>
            private void OnUpdateClientServerTimeMessageReceived(NetworkWorldUpdateClientServerTimeMessage message)
            {
                NetworkTransportManager.instance.clientConnection.ping = message.latency;
            }
            /// <summary>
            /// Client path: only ids this client owns send anything, and only their reliable queued
            /// messages, one owned-object message per id. Queued unreliable messages are not sent
            /// from here.
            /// </summary>
            protected void ClientSendNetworkMessages()
            {
                for (int i = 0; i < _factories.Count; i++)
                {
                    _factories[i].OnManagerClientUpdate();
                }
                LinkedListNode<NetworkWorldId> idNode = _activeNetworkWorldMonoBehaviours.First;
                while (idNode != null)
                {
                    NetworkWorldId id = idNode.Value;
                    // Next is read before the id is handled, so the walk does not depend on the
                    // current node staying in the list.
                    idNode = idNode.Next;
                    if (id.localOwner)
                    {
                        // For an id without local authority, the serializing collection is always
                        // the local authority one, whatever connection is passed.
                        if (id.HasQueuedMessages(NetworkDeliveryType.ReliableSequenced, NetworkTransportManager.instance.clientConnection))
                        {
                            _updateOwnedObjectMessage.networkObject = id;
                            _updateOwnedObjectMessage.Send();
                            // Clearing right after sending keeps the same messages from going out
                            // again next frame; the clear takes effect only while
                            // hasQueuedMessages is set.
                            id.ClearQueuedMessages();
                        }
                    }
                }
            }

            #endregion
            #region Private Members

            private INetworkWorldCenterProviderInternal _centerProvider;
            private INetworkWorldPositionProvider _positionProvider;
            /// <summary>
            /// Active ids: walked for replay on clients and for clearing queues on the server.
            /// </summary>
            private LinkedList<NetworkWorldId> _activeNetworkWorldMonoBehaviours;
            /// <summary>
            /// Index table: slot i holds the id whose _index is i, or null. It is public so sibling
            /// nested types such as the factory can reach it, since they cannot see private members
            /// of this class.
            /// </summary>
            public NetworkWorldId[] _sortedNetworkWorldMonoBehaviours;
            private List<NetworkWorldObjectFactory> _factories;
            private List<NetworkWorldObjectVisibility> _visibilities;
            /// <summary>
            /// Hands out and takes back free indices below maxDynamicObjects.
            /// </summary>
            private UniqueIndexProvider _indexProvider;
            /// <summary>
            /// Ids queued by RemoveMonoBehaviour, freed at the end of the server send.
            /// </summary>
            private FiniteList<NetworkWorldId> _removedMonoBehaviours;
            /// <summary>
            /// Per-connection scratch set of ids the visibilities reported this frame, compared by
            /// index.
            /// </summary>
            protected HashSet<NetworkWorldId> _visibleConnectionMonoBehaviours;
            /// <summary>
            /// Recycled info records; the server loop walks its active nodes, one per connection.
            /// </summary>
            protected Recycling.ObjectRecycler<NetworkWorldConnectionInfo> _connectionInfo;
            /// <summary>
            /// The same records keyed by connection id, for lookup on removal and ownership
            /// changes.
            /// </summary>
            protected Dictionary<int, NetworkWorldConnectionInfo> _sortedConnectionInfo;
            /// <summary>
            /// Restarted when pings are sent; the time read when a response arrives is that
            /// connection's ping.
            /// </summary>
            protected Stopwatch _timeSinceServerClientTimeUpdated;
            protected float _remoteBaseTime;
            #region Messages
            private NetworkWorldAddVisibleIdsMessage _addVisibleObjectsMessage;
            private NetworkWorldRemoveVisibleIdsMessage _removeVisibleObjectsMessage;
            private NetworkWorldReliableUpdateMessage _reliableUpdateMessage;
            private NetworkWorldUnreliableUpdateMessage _unreliableUpdateMessage;
            private NetworkedWorldUpdateOwnedObjectMessage _updateOwnedObjectMessage;
            private NetworkWorldPingClientRequestMessage _pingClientRequestMessage;
            private NetworkWorldPingClientResponseMessage _pingClientResponseMessage;
            private NetworkWorldUpdateClientServerTimeMessage _updateClientServerTimeMessage;
            #endregion
            #endregion
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Invoked after every late update, whether or not a manager exists.
        /// </summary>
        public static Action onNetworkMessagesSent;
        /// <summary>
        /// Null before OnNetworkWorldCreated and after OnNetworkWorldDestroyed; static members that
        /// use it without a check throw in that window.
        /// </summary>
        private static NetworkWorldIdManager _manager;
        /// <summary>
        /// Read as a gate by ClearQueuedMessages, which resets it; while it is false that call does
        /// nothing.
        /// </summary>
        public bool hasQueuedMessages;

        #region Managed Callbacks
        /// <summary>
        /// Must run before any factory or visibility is constructed, since their constructors
        /// register with the manager.
        /// </summary>
        public static void OnNetworkWorldCreated()
        {
            _manager = new NetworkWorldIdManager(NetworkWorld.instance.centerProvider);
        }
        /// <summary>
        /// Removing new delegates for the same instance methods detaches the handlers added in the
        /// constructor, because delegate removal compares target and method. Calling this when no
        /// manager exists throws.
        /// </summary>
        public static void OnNetworkWorldDestroyed()
        {
            NetworkTransportManager.onConnectionCreatedServer -= _manager.AddConnection;
            NetworkTransportManager.onConnectionDestroyedServer -= _manager.RemoveConnection;
            _manager = null;
        }
        #endregion

        #region Unity Messages
        /// <summary>
        /// Only clients replay each frame; on the server, received owned-object messages are
        /// replayed as they are read.
        /// </summary>
        public static void OnNetworkWorldUpdate()
        {
            if(NetworkTransportManager.configuration.state == NetworkTransportManagerState.Client)
            {
                if (_manager != null)
                {
                    _manager.ReplayMessages();
                }
            }
        }
        /// <summary>
        /// Sends this frame's messages, then notifies listeners.
        /// </summary>
        public static void OnNetworkWorldLateUpdate()
        {
            if(_manager != null)
            {
                _manager.SendNetworkMessages();
            }
            if(onNetworkMessagesSent != null)
            {
                onNetworkMessagesSent();
            }
        }
        #endregion

        /// <summary>
        /// These static entry points forward to the manager and need the world to exist.
        /// </summary>
        public static void SetPositionProvider(INetworkWorldPositionProvider positionProvider)
        {
            _manager.SetPositionProvider(positionProvider);
        }
        /// <summary>
        /// Reference form, for ids the receiver already holds; a null id is written as none and
        /// reads back as null.
        /// </summary>
        public static void SerializeReference(BitWriter writer, NetworkWorldId id)
        {
            _manager.SerializeNetworkWorldIdReference(writer, id);
        }
        public static NetworkWorldId DeserializeReference(BitReader reader)
        {
            return _manager.DeserializeNetworkWorldIdReference(reader);
        }
        /// <summary>
        /// Index-only forms write and read the same 12-bit value as references, without resolving
        /// it to an id.
        /// </summary>
        public static void SerializeIdIndex(BitWriter writer, NetworkWorldId id)
        {
            _manager.SerializeNetworkWorldIdIndex(writer, id);
        }
        public static void SerializeIdIndex(BitWriter writer, int index)
        {
            _manager.SerializeNetworkWorldIdIndex(writer, index);
        }
        public static int DeserializeIdIndex(BitReader reader)
        {
            return _manager.DeserializeNetworkWorldIdIndex(reader);
        }
        /// <summary>
        /// Position encoding belongs to the center provider and can depend on the connection
        /// passed.
        /// </summary>
        public static void WritePosition(BitWriter writer, NetworkTransportConnection connection, Vector2 position)
        {
            _manager.WritePosition(writer, connection, position);
        }
        public static Vector2 ReadPosition(BitReader reader)
        {
            return _manager.ReadPosition(reader);
        }
        #region Properties
        /// <summary>
        /// Setting the owner also recomputes localOwner. On the authority, localOwner is true only
        /// while no connection owns the id: setting a client connection gives false, and clearing
        /// it gives true. On a client, localOwner is true whenever any owner is set and false for
        /// null.
        /// </summary>
        public NetworkTransportConnection owner
        {
            get
            {
                return _owner;
            }
            private set
            {
                _owner = value;
                if(_localAuthority)
                {
                    _localOwner = (_owner == null);
                } else
                {
                    _localOwner = (owner != null);
                }
            }
        }
        /// <summary>
        /// Set while the id is queued for removal, and reset once it has been freed.
        /// </summary>
        public bool removed { get; private set; }
        public INetworkWorldObject networkObject
        {
            get
            {
                return _networkObject;
            }
        }
        /// <summary>
        /// -1 while unregistered.
        /// </summary>
        public int index
        {
            get
            {
                return _index;
            }
        }
        public bool localAuthority
        {
            get
            {
                return _localAuthority;
            }
        }
        public bool localOwner
        {
            get
            {
                return _localOwner;
            }
        }
        /// <summary>
        /// Fetched through the object on every access rather than stored.
        /// </summary>
        protected NetworkWorldObjectFactory factory
        {
            get
            {
                return _networkObject.factory;
            }
        }
        protected NetworkWorldObjectVisibility visibility
        {
            get
            {
                return _networkObject.visibility;
            }
        }
        #endregion

        /// <summary>
        /// Authority is fixed from the transport state at this moment. Any non-Client state gets
        /// local authority and starts locally owned, while a client starts as non-owner until an
        /// owner is set. The three collections share one QosEqualityComparer.
        /// </summary>
        private NetworkWorldId(INetworkWorldObjectInternal networkObject)
        {
            _networkObject = networkObject;
            _activeListNode = new LinkedListNode<NetworkWorldId>(this);
            QosEqualityComparer comparer = new QosEqualityComparer();
            _localAuthorityMessageHandlers = new NetworkWorldIdMessageHandlerCollection(comparer);
            _remoteAuthorityLocalOwnerMessageHandlers = new NetworkWorldIdMessageHandlerCollection(comparer);
            _remoteAuthorityRemoteOwnerMessageHandlers = new NetworkWorldIdMessageHandlerCollection(comparer);
            _index = -1;
            _localAuthority = (NetworkTransportManager.configuration.state != NetworkTransportManagerState.Client);
            if (_localAuthority)
            {
                _localOwner = true;
            }
        }

        /// <summary>
        /// RemoteAuthority_All handlers go into both remote collections, so they are written and
        /// read whether or not the peer owns the id. A recipient type matching no case is ignored.
        /// </summary>
        public void AddMessageHandler(NetworkWorldIdMessageHandler handler)
        {
            switch (handler.recipientType)
            {
                case NetworkWorldObjectMessageRecipientType.LocalAuthority:
                    _localAuthorityMessageHandlers.AddMessageHandler(handler);
                    break;
                case NetworkWorldObjectMessageRecipientType.RemoteAuthority_All:
                    _remoteAuthorityLocalOwnerMessageHandlers.AddMessageHandler(handler);
                    _remoteAuthorityRemoteOwnerMessageHandlers.AddMessageHandler(handler);
                    break;
                case NetworkWorldObjectMessageRecipientType.RemoteAuthority_LocalOwner:
                    _remoteAuthorityLocalOwnerMessageHandlers.AddMessageHandler(handler);
                    break;
                case NetworkWorldObjectMessageRecipientType.RemoteAuthority_RemoteOwner:
                    _remoteAuthorityRemoteOwnerMessageHandlers.AddMessageHandler(handler);
                    break;
            }
        }
        /// <summary>
        /// For each handler of the chosen list, in order, writes one presence bit and, when it is
        /// set, that handler's messages. With handlers A, B and C and only B queued, the output is
        /// 0, 1, B's messages, 0. A null list writes nothing. The reader walks its own list the
        /// same way, so both sides need the same handlers in the same order for that delivery type.
        /// </summary>
        public void SerializeNetworkMessages(BitWriter writer, NetworkTransportConnection connection, NetworkDeliveryType type)
        {
            List<NetworkWorldIdMessageHandler> handlers = GetSerializingNetworkMessageList(type, connection);
            if (handlers == null)
            {
                return;
            }
            for (int i = 0; i < handlers.Count; i++)
            {
                if (!handlers[i].hasQueuedMessages)
                {
                    writer.Write(false);
                }
                else
                {
                    writer.Write(true);
                    handlers[i].WriteMessages(writer, connection);
                }
            }
        }
        /// <summary>
        /// Reads one presence bit per handler in the collection this peer reads from. On the server
        /// that is the local authority collection, matching what a client writes; on a client it is
        /// the owner or non-owner collection, matching what the server chose for this connection.
        /// </summary>
        public void DeserializeNetworkMessages(BitReader reader, NetworkTransportConnection connection, NetworkDeliveryType type, float messageDelay)
        {
            List<NetworkWorldIdMessageHandler> handlers = GetDeserializingNetworkMessageList(type);
            if (handlers == null)
            {
                return;
            }
            for (int i = 0; i < handlers.Count; i++)
            {
                if (reader.ReadBool())
                {
                    handlers[i].ReadMessages(reader, connection, messageDelay);
                }
            }
        }
        /// <summary>
        /// True when any handler in the list that would be written to this connection for the
        /// delivery type has queued messages; a null list gives false.
        /// </summary>
        public bool HasQueuedMessages(NetworkDeliveryType type, NetworkTransportConnection connection)
        {
            List<NetworkWorldIdMessageHandler> handlers = GetSerializingNetworkMessageList(type, connection);
            if (handlers == null)
            {
                return false;
            }
            for (int i = 0; i < handlers.Count; i++)
            {
                if (handlers[i].hasQueuedMessages)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Clears only the outgoing side: both remote collections on the authority, and the local
        /// authority collection on a client.
        /// </summary>
        public void ClearQueuedMessages()
        {
            if (!hasQueuedMessages)
            {
                return;
            }
            hasQueuedMessages = false;
            if (localAuthority)
            {
                _remoteAuthorityLocalOwnerMessageHandlers.ClearQueuedMessages();
                _remoteAuthorityRemoteOwnerMessageHandlers.ClearQueuedMessages();
            }
            else
            {
                _localAuthorityMessageHandlers.ClearQueuedMessages();
            }
        }
        /// <summary>
        /// Replays the collection chosen by GetDeserializingMessageHandlerCollection.
        /// </summary>
        public void ReplayMessages()
        {
            GetDeserializingMessageHandlerCollection().ReplayMessages();
        }

        protected void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
        {
            _networkObject.SerializeNetworkState(writer, connection);
        }
        protected void DeserializeNetworkState(BitReader reader, float messageDelay)
        {
            _networkObject.DeserializeNetworkState(reader, messageDelay);
        }
        protected void SerializeNetworkRemovalData(BitWriter writer, NetworkTransportConnection connection)
        {
            _networkObject.SerializeNetworkRemovalData(writer, connection);
        }
        protected void DeserializeNetworkRemovalData(BitReader reader, float messageDelay)
        {
            _networkObject.DeserializeNetworkRemovalData(reader, messageDelay);
        }
        protected void OnAdded()
        {

        }
        protected void OnRemoved()
        {

        }
        /// <summary>
        /// Does nothing when no manager exists, so objects activated outside a world stay off the
        /// active list.
        /// </summary>
        protected void Activate()
        {
            if (_manager != null)
            {
                _manager.ActivateNetworkWorldMonoBehaviour(this);
            }
        }
        /// <summary>
        /// Unlike ClearQueuedMessages, this clears all three collections and neither checks nor
        /// resets hasQueuedMessages.
        /// </summary>
        protected void Deactivate()
        {
            if (_manager != null)
            {
                _manager.DeactivateNetworkWorldMonoBehaviour(this);
            }
            _remoteAuthorityLocalOwnerMessageHandlers.ClearQueuedMessages();
            _remoteAuthorityRemoteOwnerMessageHandlers.ClearQueuedMessages();
            _localAuthorityMessageHandlers.ClearQueuedMessages();
        }
        protected List<NetworkWorldIdMessageHandler> GetSerializingNetworkMessageList(NetworkDeliveryType type, NetworkTransportConnection connection)
        {
            return GetSerializingMessageHandlerCollection(connection).GetMessageHandlerList(type);
        }
        protected List<NetworkWorldIdMessageHandler> GetDeserializingNetworkMessageList(NetworkDeliveryType type)
        {
            return GetDeserializingMessageHandlerCollection().GetMessageHandlerList(type);
        }
        /// <summary>
        /// On the authority, the owner gets the local-owner collection, and every other connection
        /// gets the remote-owner one, including when the owner is null. A client always writes its
        /// local authority collection.
        /// </summary>
        protected NetworkWorldIdMessageHandlerCollection GetSerializingMessageHandlerCollection(NetworkTransportConnection connection)
        {
            if (localAuthority)
            {
                if (connection == owner)
                {
                    return _remoteAuthorityLocalOwnerMessageHandlers;
                }
                return _remoteAuthorityRemoteOwnerMessageHandlers;
            }
            return _localAuthorityMessageHandlers;
        }
        /// <summary>
        /// The authority reads the local authority collection; a client reads the owner collection
        /// while localOwner is true and the non-owner collection otherwise.
        /// </summary>
        protected NetworkWorldIdMessageHandlerCollection GetDeserializingMessageHandlerCollection()
        {
            if (localAuthority)
            {
                return _localAuthorityMessageHandlers;
            }
            if (localOwner)
            {
                return _remoteAuthorityLocalOwnerMessageHandlers;
            }
            return _remoteAuthorityRemoteOwnerMessageHandlers;
        }

        /// <summary>
        /// Public face of a networked object: its id and a per-connection visibility test.
        /// </summary>
        public interface INetworkWorldObject
        {
            NetworkWorldId id { get; }
            bool IsVisibleToConnection(NetworkTransportConnection connection);
        }
        /// <summary>
        /// Private, so only types nested here can implement it. The manager and messages reach
        /// state, removal data, factory and visibility through it.
        /// </summary>
        private interface INetworkWorldObjectInternal : INetworkWorldObject
        {
            NetworkWorldObjectFactory factory { get; }
            NetworkWorldObjectVisibility visibility { get; }
            void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection);
            void DeserializeNetworkState(BitReader reader, float messageDelay);
            void SerializeNetworkRemovalData(BitWriter writer, NetworkTransportConnection connection);
            void DeserializeNetworkRemovalData(BitReader reader, float messageDelay);
        }
        #region Monobehaviours
        /// <summary>
        /// Base for networked objects that are not MonoBehaviours. The id is made in the
        /// constructor, and the private interface is implemented explicitly so subclasses override
        /// protected members that stay off the public surface.
        /// </summary>
        public abstract class NetworkWorldObjectInternal : INetworkWorldObjectInternal, INetworkWorldObject
        {
            private NetworkWorldId _id;

            /// <summary>
            /// Calls GetStaticFactory on each access.
            /// </summary>
            NetworkWorldObjectFactory INetworkWorldObjectInternal.factory
            {
                get
                {
                    return GetStaticFactory();
                }
            }
            NetworkWorldObjectVisibility INetworkWorldObjectInternal.visibility
            {
                get
                {
                    return GetStaticVisibility();
                }
            }
            public NetworkWorldId id
            {
                get
                {
                    return _id;
                }
            }

            public NetworkWorldObjectInternal()
            {
                _id = new NetworkWorldId(this);
            }

            public abstract bool IsVisibleToConnection(NetworkTransportConnection connection);

            /// <summary>
            /// Removal data is optional and by default nothing is written or read; an override of
            /// one side needs a matching override of the other, since the remove message reads the
            /// next id straight after it.
            /// </summary>
            protected virtual void SerializeNetworkRemovalData(BitWriter writer, NetworkTransportConnection connection)
            {

            }
            protected virtual void DeserializeNetworkRemovalData(BitReader reader, float messageDelay)
            {

            }

            protected abstract void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection);
            protected abstract void DeserializeNetworkState(BitReader reader, float messageDelay);
            protected abstract NetworkWorldObjectFactory GetStaticFactory();
            protected abstract NetworkWorldObjectVisibility GetStaticVisibility();

            void INetworkWorldObjectInternal.SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
            {
                SerializeNetworkState(writer, connection);
            }
            void INetworkWorldObjectInternal.DeserializeNetworkState(BitReader reader, float messageDelay)
            {
                DeserializeNetworkState(reader, messageDelay);
            }
            void INetworkWorldObjectInternal.SerializeNetworkRemovalData(BitWriter writer, NetworkTransportConnection connection)
            {
                SerializeNetworkRemovalData(writer, connection);
            }
            void INetworkWorldObjectInternal.DeserializeNetworkRemovalData(BitReader reader, float messageDelay)
            {
                DeserializeNetworkRemovalData(reader, messageDelay);
            }
            /// <summary>
            /// Let subclasses join and leave the manager's active list.
            /// </summary>
            protected void ActivateId()
            {
                _id.Activate();
            }
            protected void DeactivateId()
            {
                _id.Deactivate();
            }
        }
        /// <summary>
        /// MonoBehaviour variant of the same base. Its id is made in Awake, so it is null before
        /// Awake runs, and a subclass overriding Awake must call the base.
        /// </summary>
        public abstract class NetworkWorldMonoBehaviourInternal : MonoBehaviour, INetworkWorldObjectInternal, INetworkWorldObject
        {
            private NetworkWorldId _id;

            NetworkWorldObjectFactory INetworkWorldObjectInternal.factory
            {
                get
                {
                    return GetStaticFactory();
                }
            }
            NetworkWorldObjectVisibility INetworkWorldObjectInternal.visibility
            {
                get
                {
                    return GetStaticVisibility();
                }
            }
            public NetworkWorldId id
            {
                get
                {
                    return _id;
                }
            }
            /// <summary>
            /// Passthroughs to the id's flags.
            /// </summary>
            public bool localAuthority
            {
                get
                {
                    return _id.localAuthority;
                }
            }
            public bool localOwner
            {
                get
                {
                    return _id.localOwner;
                }
            }

            protected virtual void Awake()
            {
                _id = new NetworkWorldId(this);
            }
            protected virtual void SerializeNetworkRemovalData(BitWriter writer, NetworkTransportConnection connection)
            {

            }
            protected virtual void DeserializeNetworkRemovalData(BitReader reader, float messageDelay)
            {

            }

            public abstract bool IsVisibleToConnection(NetworkTransportConnection connection);

            protected abstract void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection);
            protected abstract void DeserializeNetworkState(BitReader reader, float messageDelay);
            protected abstract NetworkWorldObjectFactory GetStaticFactory();
            protected abstract NetworkWorldObjectVisibility GetStaticVisibility();

            protected void ActivateId()
            {
                _id.Activate();
            }
            protected void DeactivateId()
            {
                _id.Deactivate();
            }
            void INetworkWorldObjectInternal.SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
            {
                SerializeNetworkState(writer, connection);
            }
            void INetworkWorldObjectInternal.DeserializeNetworkState(BitReader reader, float messageDelay)
            {
                DeserializeNetworkState(reader, messageDelay);
            }
            void INetworkWorldObjectInternal.SerializeNetworkRemovalData(BitWriter writer, NetworkTransportConnection connection)
            {
                SerializeNetworkRemovalData(writer, connection);
            }
            void INetworkWorldObjectInternal.DeserializeNetworkRemovalData(BitReader reader, float messageDelay)
            {
                DeserializeNetworkRemovalData(reader, messageDelay);
            }
        }
        #endregion
        #region Factories
        /// <summary>
        /// Base for creating and removing ids of one object kind. The constructor registers it with
        /// the manager, which assigns its wire index, so it must be created after
        /// OnNetworkWorldCreated and in the same order on every peer.
        /// </summary>
        public abstract class NetworkWorldObjectFactory
        {
            public int index;

            public NetworkWorldObjectFactory()
            {
                _manager.AddFactory(this);
            }

            /// <summary>
            /// Hooks called once per client or server send, before any messages are built.
            /// </summary>
            public virtual void OnManagerClientUpdate()
            {

            }
            public virtual void OnManagerServerUpdate()
            {

            }

            /// <summary>
            /// The serialize and deserialize pair must consume the same bits, since the add message
            /// reads the next header or the states right after. When the deserialize side returns
            /// null, that id gets no state read.
            /// </summary>
            public abstract void SerializeNetworkWorldMonoBehaviour(BitWriter writer, NetworkWorldId monoBehaviour);
            public abstract NetworkWorldId DeserializeNetworkWorldMonoBehaviour(BitReader reader, NetworkTransportConnection owner, float messageDelay);
            /// <summary>
            /// Called on the client from a remove message, with the delay read from it.
            /// </summary>
            public abstract void ScheduleMonoBehaviourRemoval(NetworkWorldId monoBehaviour, float messageDelay);
            /// <summary>
            /// Called from RemoveMonoBehaviourImmediate while the id's index is still set.
            /// </summary>
            public abstract void RemoveMonoBehaviour(NetworkWorldId monoBehaviour);

            /// <summary>
            /// The helpers below give subclasses access to the manager and to the id's private
            /// index.
            /// </summary>
            protected void SerializeNetworkWorldMonoBehaviourIndex(BitWriter writer, NetworkWorldId monoBehaviour)
            {
                _manager.SerializeNetworkWorldIdIndex(writer, monoBehaviour);
            }
            protected int DeserializeNetworkWorldMonoBehaviourIndex(BitReader reader)
            {
                return _manager.DeserializeNetworkWorldIdIndex(reader);
            }
            protected int GetIdIndex(NetworkWorldId id)
            {
                return id._index;
            }
            protected NetworkWorldId GetIdWithIndex(int index)
            {
                return _manager.GetMonoBehaviourWithIndex(index);
            }
            /// <summary>
            /// Server form: takes a fresh index and records the owner.
            /// </summary>
            protected void AddId(NetworkWorldId id, NetworkTransportConnection connection)
            {
                _manager.AddMonoBehaviour(id, connection);
            }
            /// <summary>
            /// Client form: uses the index the server sent. Negatives, such as the -1 that a 0 on
            /// the wire decodes to, are logged and skipped.
            /// </summary>
            protected void AddId(NetworkWorldId id, int index)
            {
                if (index < 0)
                {
                    Debug.Log("Couldn't Add Id " + id.networkObject + " for index: " + index);
                    return;
                }
                _manager.AddMonoBehaviour(id, index);
            }
            /// <summary>
            /// Marks the id for deferred removal through RemoveMonoBehaviour.
            /// </summary>
            protected void RemoveId(NetworkWorldId id)
            {
                _manager.RemoveMonoBehaviour(id);
            }
            /// <summary>
            /// Goes through the owner setter, so localOwner is recomputed; unlike AddId, it does
            /// not change any connection's owned-index list.
            /// </summary>
            protected void SetIdOwner(NetworkWorldId id, NetworkTransportConnection connection)
            {
                if(id == null)
                {
                    Debug.Log("Can't Set Owner For Null Id");
                    return;
                }
                id.owner = connection;
            }
            /// <summary>
            /// Clears only the table slot; the index stays held in the index provider and on the
            /// id, and removed is unchanged.
            /// </summary>
            protected void RemoveMonoBehaviourFromSortedList(NetworkWorldId monoBehaviour)
            {
                if(monoBehaviour._index < 0 || monoBehaviour._index >= _manager._sortedNetworkWorldMonoBehaviours.Length)
                {
                    Debug.Log("Can't remove MonoBehaviour " + monoBehaviour.networkObject + " with index: " + monoBehaviour._index);
                    return;
                }
                if(_manager._sortedNetworkWorldMonoBehaviours[monoBehaviour._index] == null)
                {
                    Debug.Log("MonoBehaviour already removed from sorted list: " + monoBehaviour.networkObject);
                    return;
                }
                _manager._sortedNetworkWorldMonoBehaviours[monoBehaviour._index] = null;
            }
        }
        #endregion
        #region Visibility

        /// <summary>
        /// Treats ids as equal when their indices match, and uses the index as the hash. Every
        /// unregistered id has -1, so all of them compare equal to each other.
        /// </summary>
        public class NetworkWorldIdComparer : IEqualityComparer<NetworkWorldId>
        {
            public bool Equals(NetworkWorldId monoBehaviour0, NetworkWorldId monoBehaviour1)
            {
                return monoBehaviour0._index == monoBehaviour1._index;
            }
            public int GetHashCode(NetworkWorldId monoBehaviour)
            {
                return monoBehaviour._index;
            }
        }
        /// <summary>
        /// Base for deciding which ids each connection sees. The constructor registers it with the
        /// manager, so it needs an existing world; every registered visibility runs for every
        /// connection in each server frame.
        /// </summary>
        public abstract class NetworkWorldObjectVisibility
        {
            public NetworkWorldObjectVisibility()
            {
                _manager.AddVisibility(this);
            }

            public abstract void Refresh();
            /// <summary>
            /// Ids appended to addedIds are sent in add messages. Any id in
            /// connectionInfo.visibility left out of visibleIds is removed from it and sent in a
            /// remove message.
            /// </summary>
            public abstract void UpdateConnectionInfo(NetworkWorldConnectionInfo connectionInfo, FiniteList<NetworkWorldId> addedIds, HashSet<NetworkWorldId> visibleIds);

            protected int GetIdIndex(NetworkWorldId id)
            {
                return id._index;
            }
            /// <summary>
            /// Returns the connection's center from the center provider, not the raw position from
            /// the position provider.
            /// </summary>
            protected Vector2 GetPositionForConnection(NetworkTransportConnection connection)
            {
                return _manager.GetConnectionCenter(connection);
            }
        }
        #endregion
        #region Center Provider
        /// <summary>
        /// MonoBehaviour base for the center provider the manager is built with. The private
        /// interface is implemented explicitly and forwards to protected abstract members, so
        /// outside code calls them only through the manager.
        /// </summary>
        public abstract class NetworkWorldCenterProviderInternal : MonoBehaviour, INetworkWorldCenterProviderInternal
        {
            protected abstract void WritePosition(BitWriter writer, NetworkTransportConnection connection, Vector2 position);
            protected abstract Vector2 ReadPosition(BitReader reader);
            protected abstract void WriteState(BitWriter writer, NetworkTransportConnection connection);
            protected abstract void WritePreviousState(BitWriter writer, NetworkTransportConnection connection);
            protected abstract bool ReadAndSetState(BitReader reader);
            protected abstract void ClearState();
            protected abstract void AddConnection(NetworkTransportConnection connection);
            protected abstract void RemoveConnection(NetworkTransportConnection connection);
            /// <summary>
            /// Called for each connection every server frame, before the visibilities run; the
            /// server loop ignores the returned bool.
            /// </summary>
            protected abstract bool UpdateConnectionCenter(NetworkWorldConnectionInfo connectionInfo);
            protected abstract Vector2 GetConnectionCenter(NetworkTransportConnection connection);

            void INetworkWorldCenterProviderInternal.WritePosition(BitWriter writer, NetworkTransportConnection connection, Vector2 position)
            {
                WritePosition(writer, connection, position);
            }
            Vector2 INetworkWorldCenterProviderInternal.ReadPosition(BitReader reader)
            {
                return ReadPosition(reader);
            }
            void INetworkWorldCenterProviderInternal.WriteState(BitWriter writer, NetworkTransportConnection connection)
            {
                WriteState(writer, connection);
            }
            void INetworkWorldCenterProviderInternal.WritePreviousState(BitWriter writer, NetworkTransportConnection connection)
            {
                WritePreviousState(writer, connection);
            }
            bool INetworkWorldCenterProviderInternal.ReadAndSetState(BitReader reader)
            {
                return ReadAndSetState(reader);
            }
            void INetworkWorldCenterProviderInternal.ClearState()
            {
                ClearState();
            }
            void INetworkWorldCenterProviderInternal.AddConnection(NetworkTransportConnection connection)
            {
                AddConnection(connection);
            }
            void INetworkWorldCenterProviderInternal.RemoveConnection(NetworkTransportConnection connection)
            {
                RemoveConnection(connection);
            }
            bool INetworkWorldCenterProviderInternal.UpdateConnectionCenter(NetworkWorldConnectionInfo connectionInfo)
            {
                return UpdateConnectionCenter(connectionInfo);
            }
            Vector2 INetworkWorldCenterProviderInternal.GetConnectionCenter(NetworkTransportConnection connection)
            {
                return GetConnectionCenter(connection);
            }

            /// <summary>
            /// Raw position from the provider set through SetPositionProvider.
            /// </summary>
            protected Vector2 GetPositionForConnection(NetworkTransportConnection connection)
            {
                return _manager.GetPositionForConnection(connection);
            }
        }

        /// <summary>
        /// Private, so only types nested in NetworkWorldId can implement it.
        /// </summary>
        private interface INetworkWorldCenterProviderInternal
        {
            void WritePosition(BitWriter writer, NetworkTransportConnection connection, Vector2 position);
            Vector2 ReadPosition(BitReader reader);
            void WriteState(BitWriter writer, NetworkTransportConnection connection);
            void WritePreviousState(BitWriter writer, NetworkTransportConnection connection);
            bool ReadAndSetState(BitReader reader);
            void ClearState();
            void AddConnection(NetworkTransportConnection connection);
            void RemoveConnection(NetworkTransportConnection connection);
            bool UpdateConnectionCenter(NetworkWorldConnectionInfo connectionInfo);
            Vector2 GetConnectionCenter(NetworkTransportConnection connection);
        }
        #endregion
        #region Messages
        #region Receive
        /// <summary>
        /// Sent by a client for an id it owns, carrying its queued reliable messages; received on
        /// the server.
        /// </summary>
        [NetworkTransportMessage(NetworkDeliveryType.ReliableSequenced)]
        public class NetworkedWorldUpdateOwnedObjectMessage : NetworkTransportMessageReceiveServerSingleton
        {
            public NetworkWorldId networkObject;

            protected override bool _logDebugData
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Writes the delay, the id reference, then the handler messages from the client's
            /// local authority collection.
            /// </summary>
            protected override void WriteValues(BitWriter writer, NetworkTransportConnection connection)
            {
                _manager.WriteMessageDelay(writer, connection);
                NetworkWorldId.SerializeReference(writer, networkObject);
                networkObject.SerializeNetworkMessages(writer, connection, NetworkDeliveryType.ReliableSequenced);
            }
            /// <summary>
            /// The server reads the messages only when the id exists and the sender is its owner;
            /// otherwise the rest of the payload is left unread. Accepted messages are replayed at
            /// once, because the server does not replay each frame.
            /// </summary>
            protected override void ReadValues(BitReader reader, NetworkTransportConnection connection)
            {
                float messageDelay = _manager.ReadMessageDelay(reader, connection);
                NetworkWorldId networkObject = NetworkWorldId.DeserializeReference(reader);
                if (networkObject != null && networkObject.owner == connection)
                {
                    networkObject.DeserializeNetworkMessages(reader, connection, NetworkDeliveryType.ReliableSequenced, messageDelay);
                    networkObject.ReplayMessages();
                }
            }
        }
        /// <summary>
        /// Received by clients. Each part holds all headers first, then all states, and each
        /// section is followed by a bit-position marker.
        /// </summary>
        [NetworkTransportMessage(NetworkDeliveryType.ReliableSequenced)]
        private class NetworkWorldAddVisibleIdsMessage : NetworkTransportMessageReceiveClient
        {
            public FiniteList<NetworkWorldId> addedIds { get; protected set; }
            // A Send writes the added ids from partStart on, at most idsPerPart of them, so that
            // their ids and states fit the transport's 4096-byte write buffer.
            public const int idsPerPart = 32;
            public int partStart;

            /// <summary>
            /// Sized to the table. The server loop uses this list for the pending additions of the
            /// current connection, and a client uses it as scratch while reading.
            /// </summary>
            public NetworkWorldAddVisibleIdsMessage()
            {
                addedIds = new FiniteList<NetworkWorldId>(NetworkWorld.instance.maxDynamicObjects);
            }

            /// <summary>
            /// Writes the delay, the part's count in 12 bits, every header, and the current bit
            /// position, then each state followed by the bit position after it. An id with no index
            /// is logged but still written.
            /// </summary>
            protected override void WriteValues(BitWriter writer, NetworkTransportConnection connection)
            {
                _manager.WriteMessageDelay(writer, connection);
                int partEnd = Mathf.Min(addedIds.Count, partStart + idsPerPart);
                writer.Write(partEnd - partStart, 12);
                for (int i = partStart; i < partEnd; i++)
                {
                    if (addedIds[i]._index < 0)
                    {
                        Debug.LogError("Index unset for item: " + addedIds[i].networkObject);
                    }
                    _manager.SerializeNetworkWorldId(writer, addedIds[i], connection);
                }
                writer.Write(writer.bitIndex);
                for (int i = partStart; i < partEnd; i++)
                {
                    addedIds[i].SerializeNetworkState(writer, connection);
                    writer.Write(writer.bitIndex);
                }
            }
            /// <summary>
            /// Reads all headers first, letting the factories create the ids, then reads each
            /// state. Before each marker, the reader's own bit position is compared with the
            /// written one; a mismatch is logged and reading goes on.
            /// </summary>
            protected override void ReadValues(BitReader reader, NetworkTransportConnection connection)
            {
                float messageDelay = _manager.ReadMessageDelay(reader, connection);
                int addedIdCount = reader.ReadInt(12);
                for (int i = 0; i < addedIdCount; i++)
                {
                    addedIds.Add(_manager.DeserializeNetworkWorldId(reader, messageDelay));
                }
                int bitIndex = reader.bitIndex;
                int bitIndex2 = reader.ReadInt();
                if(bitIndex != bitIndex2)
                {
                    Debug.Log("Read/Write mismatch for object ids");
                }
                for (int i = 0; i < addedIds.Count; i++)
                {
                    if(addedIds[i] != null)
                    {
                        addedIds[i].DeserializeNetworkState(reader, messageDelay);
                        bitIndex = reader.bitIndex;
                        bitIndex2 = reader.ReadInt();
                        if (bitIndex != bitIndex2)
                        {
                            Debug.Log("Read/Write Mismatch For Object: " + addedIds[i].networkObject + ": " + bitIndex + ": " + bitIndex2);
                        }
                    } else
                    {
                        Debug.Log("NULL ID IN ADD MESSAGE");
                    }
                }
                // Cleared so the next message starts from an empty list.
                addedIds.Clear();
            }
        }
        /// <summary>
        /// Received by clients: for each id, its reference followed by its object-specific removal
        /// data.
        /// </summary>
        [NetworkTransportMessage(NetworkDeliveryType.ReliableSequenced)]
        private class NetworkWorldRemoveVisibleIdsMessage : NetworkTransportMessageReceiveClient
        {
            public FiniteList<NetworkWorldId> removedIds { get; protected set; }

            public NetworkWorldRemoveVisibleIdsMessage()
            {
                removedIds = new FiniteList<NetworkWorldId>(NetworkWorld.instance.maxDynamicObjects);
            }

            protected override void WriteValues(BitWriter writer, NetworkTransportConnection connection)
            {
                _manager.WriteMessageDelay(writer, connection);
                writer.Write(removedIds.Count, 12);
                for (int i = 0; i < removedIds.Count; i++)
                {
                    _manager.SerializeNetworkWorldIdReference(writer, removedIds[i]);
                    removedIds[i].SerializeNetworkRemovalData(writer, connection);
                }
            }
            /// <summary>
            /// The loop stops at the first id the client does not hold, because only the object
            /// knows the length of its removal data, so the rest cannot be parsed. Known ids read
            /// their data, then go to their factory to be removed after the delay.
            /// </summary>
            protected override void ReadValues(BitReader reader, NetworkTransportConnection connection)
            {
                float messageDelay = _manager.ReadMessageDelay(reader, connection);
                int removedIdCount = reader.ReadInt(12);
                for (int i = 0; i < removedIdCount; i++)
                {
                    NetworkWorldId id = _manager.DeserializeNetworkWorldIdReference(reader);
                    if(id == null)
                    {
                        return;
                    }
                    id.DeserializeNetworkRemovalData(reader, messageDelay);
                    _manager.ScheduleMonoBehaviourRemoval(id, messageDelay);
                }
            }
        }

        /// <summary>
        /// Request and response carry no payload; only the time between them matters.
        /// </summary>
        [NetworkTransportMessage(NetworkDeliveryType.ReliableSequenced)]
        private class NetworkWorldPingClientRequestMessage : NetworkTransportMessageReceiveClient<NetworkWorldPingClientRequestMessage>
        {
            public NetworkWorldPingClientRequestMessage(Action<NetworkWorldPingClientRequestMessage> callback) : base(callback)
            {
            }

            protected override void WriteValues(BitWriter writer, NetworkTransportConnection connection)
            {
            }
            protected override void ReadValues(BitReader reader, NetworkTransportConnection connection)
            {
            }
        }
        [NetworkTransportMessage(NetworkDeliveryType.ReliableSequenced)]
        public class NetworkWorldPingClientResponseMessage : NetworkTransportMessageReceiveServerSingleton<NetworkWorldPingClientResponseMessage>
        {
            public NetworkWorldPingClientResponseMessage(Action<NetworkWorldPingClientResponseMessage, NetworkTransportConnection> callback) : base(callback)
            {
            }

            protected override void WriteValues(BitWriter writer, NetworkTransportConnection connection)
            {
            }
            protected override void ReadValues(BitReader reader, NetworkTransportConnection connection)
            {
            }
        }

        /// <summary>
        /// Carries the measured round trip to the client as a ushort.
        /// </summary>
        [NetworkTransportMessage(NetworkDeliveryType.ReliableSequenced)]
        private class NetworkWorldUpdateClientServerTimeMessage : NetworkTransportMessageReceiveClient<NetworkWorldUpdateClientServerTimeMessage>
        {
            public ushort latency;

            public NetworkWorldUpdateClientServerTimeMessage(Action<NetworkWorldUpdateClientServerTimeMessage> callback) : base(callback)
            {
            }

            protected override void WriteValues(BitWriter writer, NetworkTransportConnection connection)
            {
                writer.Write(latency);
            }
            protected override void ReadValues(BitReader reader, NetworkTransportConnection connection)
            {
                latency = reader.ReadUShort();
            }
        }
        #endregion
        #region Send
        /// <summary>
        /// Base for the per-connection update messages. Sampling picks the visible ids that pass
        /// ShouldAddNetworkWorldObjectToList, and the message is worth sending only when at least
        /// one was picked.
        /// </summary>
        private abstract class NetworkWorldUpdateMessage : NetworkTransportMessageReceiveClient
        {
            /// <summary>
            /// The connection sampled last, set by SampleVisibleObjects.
            /// </summary>
            protected NetworkWorldConnectionInfo _connectionInfo;
            protected FiniteList<NetworkWorldId> _nearbyUpdatedObjects;
            protected abstract bool ShouldAddNetworkWorldObjectToList(NetworkWorldId networkObject, NetworkTransportConnection connection);
            protected abstract void WriteNetworkObject(BitWriter writer, NetworkWorldId networkObject, NetworkTransportConnection connection);
            protected abstract bool ReadNetworkObject(BitReader reader, float messageDelay);

            public virtual bool shouldWriteData
            {
                get
                {
                    return _nearbyUpdatedObjects.Count > 0;
                }
            }

            public NetworkWorldUpdateMessage()
            {
                _nearbyUpdatedObjects = new FiniteList<NetworkWorldId>(NetworkWorld.instance.maxDynamicObjects);
            }

            /// <summary>
            /// Rebuilds the picked list for one connection from its currently visible ids, in their
            /// order.
            /// </summary>
            protected virtual void SampleVisibleObjects(NetworkWorldConnectionInfo connectionInfo)
            {
                _connectionInfo = connectionInfo;
                _nearbyUpdatedObjects.Clear();
                for (int i = 0; i < connectionInfo.visibility.visibleObjects; i++)
                {
                    SampleVisibleObject(connectionInfo.visibility[i], connectionInfo.connection);
                }
            }
            /// <summary>
            /// Writes the delay, the count in 12 bits, then each picked object.
            /// </summary>
            protected virtual void WriteNetworkObjects(BitWriter writer, NetworkTransportConnection connection)
            {
                _manager.WriteMessageDelay(writer, connection);
                writer.Write(_nearbyUpdatedObjects.Count, 12);
                for (int i = 0; i < _nearbyUpdatedObjects.Count; i++)
                {
                    WriteNetworkObject(writer, _nearbyUpdatedObjects[i], connection);
                }
            }
            /// <summary>
            /// Runs on a client, so the delay is read against the client's own connection. Reading
            /// stops at the first object ReadNetworkObject rejects, since the length of its data is
            /// not known.
            /// </summary>
            protected virtual void ReadNetworkObjects(BitReader reader)
            {
                float messageDelay = _manager.ReadMessageDelay(reader, NetworkTransportManager.instance.clientConnection);
                int networkObjectCount = reader.ReadInt(12);
                for (int i = 0; i < networkObjectCount; i++)
                {
                    if (!ReadNetworkObject(reader, messageDelay))
                    {
                        return;
                    }
                }
            }
            protected virtual void SampleVisibleObject(NetworkWorldId networkObject, NetworkTransportConnection connection)
            {
                if (ShouldAddNetworkWorldObjectToList(networkObject, connection))
                {
                    _nearbyUpdatedObjects.Add(networkObject);
                }
            }
        }
        [NetworkTransportMessage(NetworkDeliveryType.ReliableSequenced)]
        private class NetworkWorldReliableUpdateMessage : NetworkWorldUpdateMessage
        {

            /// <summary>
            /// Picks the visible ids that have reliable messages queued for this connection.
            /// </summary>
            public void SampleData(NetworkWorldConnectionInfo connectionInfo)
            {
                SampleVisibleObjects(connectionInfo);
            }

            protected override void WriteValues(BitWriter writer, NetworkTransportConnection connection)
            {
                WriteNetworkObjects(writer, connection);
            }
            protected override void ReadValues(BitReader reader, NetworkTransportConnection connection)
            {
                ReadNetworkObjects(reader);
            }

            protected override bool ShouldAddNetworkWorldObjectToList(NetworkWorldId networkObject, NetworkTransportConnection connection)
            {
                return networkObject.HasQueuedMessages(NetworkDeliveryType.ReliableSequenced, connection);
            }
            protected override void WriteNetworkObject(BitWriter writer, NetworkWorldId networkObject, NetworkTransportConnection connection)
            {
                NetworkWorldId.SerializeReference(writer, networkObject);
                networkObject.SerializeNetworkMessages(writer, connection, NetworkDeliveryType.ReliableSequenced);
            }
            /// <summary>
            /// An unknown id ends the read; known ids read their reliable handler messages with no
            /// connection.
            /// </summary>
            protected override bool ReadNetworkObject(BitReader reader, float messageDelay)
            {
                NetworkWorldId networkObject = NetworkWorldId.DeserializeReference(reader);
                if (networkObject == null)
                {
                    return false;
                }
                networkObject.DeserializeNetworkMessages(reader, null, NetworkDeliveryType.ReliableSequenced, messageDelay);
                return true;
            }
        }
        /// <summary>
        /// Unreliable variant that prefixes the center provider state for the connection.
        /// </summary>
        [NetworkTransportMessage(NetworkDeliveryType.Unreliable)]
        private class NetworkWorldUnreliableUpdateMessage : NetworkWorldUpdateMessage
        {
            protected override bool _logDebugData
            {
                get
                {
                    return false;
                }
            }

            public void SampleData(NetworkWorldConnectionInfo connectionInfo)
            {
                SampleVisibleObjects(connectionInfo);
            }

            /// <summary>
            /// Center state goes first, so the reader can set it before any object data.
            /// </summary>
            protected override void WriteValues(BitWriter writer, NetworkTransportConnection connection)
            {
                _manager.WriteCenterProviderState(writer, connection);
                WriteNetworkObjects(writer, connection);
            }
            /// <summary>
            /// The whole message is dropped when there is no manager or the center provider rejects
            /// the state. Otherwise the state stays set only while the objects are read, and is
            /// cleared afterwards.
            /// </summary>
            protected override void ReadValues(BitReader reader, NetworkTransportConnection connection)
            {
                if (_manager == null || !_manager.ReadAndSetCenterProviderState(reader))
                {
                    return;
                }
                ReadNetworkObjects(reader);
                _manager.ClearCenterProviderState();
            }

            /// <summary>
            /// Picks the visible ids that have unreliable messages queued for this connection.
            /// </summary>
            protected override bool ShouldAddNetworkWorldObjectToList(NetworkWorldId networkObject, NetworkTransportConnection connection)
            {
                return (networkObject.HasQueuedMessages(NetworkDeliveryType.Unreliable, connection));
            }
            protected override void WriteNetworkObject(BitWriter writer, NetworkWorldId networkObject, NetworkTransportConnection connection)
            {
                NetworkWorldId.SerializeReference(writer, networkObject);
                networkObject.SerializeNetworkMessages(writer, connection, NetworkDeliveryType.Unreliable);
            }
            protected override bool ReadNetworkObject(BitReader reader, float messageDelay)
            {
                NetworkWorldId networkObject = NetworkWorldId.DeserializeReference(reader);
                if (networkObject == null)
                {
                    return false;
                }
                networkObject.DeserializeNetworkMessages(reader, null, NetworkDeliveryType.Unreliable, messageDelay);
                return true;
            }
        }
        #endregion
        #endregion
        #endregion
    }
}

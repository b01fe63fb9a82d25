/*
 * Decides, on the server, which network world objects each connection can see. It does this for
 * MonoBehaviour-based objects and for plain objects built by a per-type factory. Each object keeps
 * a list of visibility providers, created only on the server. Its owner always sees it, and any
 * other connection sees it if at least one provider reports the connection visible. A static
 * registry per object kind walks its objects in UpdateConnectionInfo. It marks ids new to a
 * connection and collects every id currently visible. The static registry and factory must be
 * created before any object registers and are nulled on teardown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Utilities.Singletons;

namespace Utilities.Networking
{
    /// <summary>
    /// Base for MonoBehaviours whose replication to a connection depends on ownership and attached
    /// visibility providers, all sharing one static registry.
    /// </summary>
    public abstract class NetworkWorldConnectionVisibleMonoBehaviour : NetworkWorldRecycleableMonoBehaviour
    {
        #region Static Methods
        /// <summary>
        /// Creates the shared registry and the factory named "NetworkWorldObjects". It must run
        /// before any instance calls AddToVisibility, because that method dereferences _visibility.
        /// </summary>
        public static void OnNetworkWorldCreated()
        {
            _visibility = new NetworkWorldConnectionVisibleMonoBehaviourVisibility();

            CreateFactory("NetworkWorldObjects");
        }

        /// <summary>
        /// After this, AddToVisibility and RemoveFromVisibility would dereference a null registry
        /// until OnNetworkWorldCreated runs again.
        /// </summary>
        public static void OnNetworkWorldDestroyed()
        {
            _visibility = null;

            DestroyFactory();
        }
        #endregion

        #region Static Variables
        /// <summary>
        /// A single registry shared by every instance of every subclass.
        /// </summary>
        private static NetworkWorldConnectionVisibleMonoBehaviourVisibility _visibility;
        #endregion

        #region Constructors
        protected override void Awake()
        {
            base.Awake();

            // The provider list is created only on the server, so on clients it stays null. The
            // provider methods and IsVisibleToConnection return before touching it there.
            if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer == true)
            {
                _visibilityProviders = new List<INetworkWorldConnectionVisibilityProvider>();
            }
        }
        #endregion

        /// <summary>
        /// Holds every registered MonoBehaviour of this kind and computes their per-connection
        /// visibility when asked.
        /// </summary>
        public class NetworkWorldConnectionVisibleMonoBehaviourVisibility : NetworkWorldId.NetworkWorldObjectVisibility
        {
            #region Constructors
            public NetworkWorldConnectionVisibleMonoBehaviourVisibility()
            {
                _monoBehaviours = new List<NetworkWorldConnectionVisibleMonoBehaviour>();
            }
            #endregion

            #region Public Methods
            public void AddConnectionVisibleMonoBehaviour(NetworkWorldConnectionVisibleMonoBehaviour monoBehaviour)
            {
                _monoBehaviours.Add(monoBehaviour);
            }

            public void RemoveConnectionVisibleMonoBehaviour(NetworkWorldConnectionVisibleMonoBehaviour monoBehaviour)
            {
                _monoBehaviours.Remove(monoBehaviour);
            }

            /// <summary>
            /// Nothing is cached; visibility is recomputed on every UpdateConnectionInfo call.
            /// </summary>
            public override void Refresh()
            {

            }

            /// <summary>
            /// Suppose object A is already in connectionInfo.visibility, B is not, and both pass
            /// IsVisibleToConnection. Then only B goes to addedIds and into
            /// connectionInfo.visibility, while both A and B go to visibleIds.
            /// </summary>
            public override void UpdateConnectionInfo(NetworkWorldConnectionInfo connectionInfo, FiniteList<NetworkWorldId> addedIds, HashSet<NetworkWorldId> visibleIds)
            {
                for (int iGlobal = 0; iGlobal < _monoBehaviours.Count; iGlobal++)
                {
                    NetworkWorldId id = _monoBehaviours[iGlobal].id;

                    // Removed ids are skipped entirely, so they are neither added nor reported as
                    // visible.
                    if (id.removed == true) continue;

                    if (_monoBehaviours[iGlobal].IsVisibleToConnection(connectionInfo.connection) == true)
                    {
                        // connectionInfo.visibility outlives this call, so an id is reported in
                        // addedIds only the first time it becomes visible to that connection.
                        if (connectionInfo.visibility.Contains(id) == false)
                        {
                            connectionInfo.visibility.Add(id);

                            addedIds.Add(id);
                        }

                        // visibleIds receives every id visible now, whether newly added or already
                        // known.
                        visibleIds.Add(id);
                    }
                }
            }
            #endregion

            #region Variables
            private List<NetworkWorldConnectionVisibleMonoBehaviour> _monoBehaviours;
            #endregion
        }

        #region Public Methods
        /// <summary>
        /// Only the server answers true. The owner always sees its own object. Other connections
        /// see it if any provider says so, so with no providers a non-owner gets false.
        /// </summary>
        public override bool IsVisibleToConnection(NetworkTransportConnection connection)
        {
            if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer == false) return false;
            if (id.removed == true) return false;

            // Ownership short-circuits the provider loop.
            if (id.owner == connection) return true;


            bool shouldBeVisible = false;

            for (int iGlobal = 0; iGlobal < _visibilityProviders.Count; iGlobal++)
            {
                if (_visibilityProviders[iGlobal].IsConnectionVisible(connection) == true)
                {
                    shouldBeVisible = true;

                    break;
                }
            }

            return shouldBeVisible;
        }

        /// <summary>
        /// Null providers are ignored. List.Add accepts the same provider twice, so it would then
        /// need two removals.
        /// </summary>
        public void AddVisibilityProvider(INetworkWorldConnectionVisibilityProvider provider)
        {
            if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer == false) return;

            if (provider == null) return;

            _visibilityProviders.Add(provider);
        }

        /// <summary>
        /// List.Remove drops only the first matching entry; a provider that was never added is
        /// simply not found.
        /// </summary>
        public void RemoveVisibilityProvider(INetworkWorldConnectionVisibilityProvider provider)
        {
            if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer == false) return;

            if (provider == null) return;

            _visibilityProviders.Remove(provider);
        }
        #endregion

        #region Protected Methods
        protected override NetworkWorldId.NetworkWorldObjectVisibility GetStaticVisibility()
        {
            return _visibility;
        }

        /// <summary>
        /// Registers this instance with the shared registry so UpdateConnectionInfo considers it.
        /// </summary>
        protected override void AddToVisibility()
        {
            _visibility.AddConnectionVisibleMonoBehaviour(this);
        }

        protected override void RemoveFromVisibility()
        {
            _visibility.RemoveConnectionVisibleMonoBehaviour(this);
        }
        #endregion

        #region Variables
        /// <summary>
        /// Stays null on clients; see Awake.
        /// </summary>
        private List<INetworkWorldConnectionVisibilityProvider> _visibilityProviders;
        #endregion
    }

    /// <summary>
    /// Because static fields belong to each closed generic type, every T gets its own factory and
    /// registry. The new() constraint lets the factory build instances both when creating and when
    /// deserializing.
    /// </summary>
    public abstract class NetworkWorldConnectionVisibleObject<T> : NetworkWorldConnectionVisibleObject where T : NetworkWorldConnectionVisibleObject<T>, new()
    {
        private class NetworkWorldConnectionVisibleObjectFactory : NetworkWorldId.NetworkWorldObjectFactory
        {
            /// <summary>
            /// Pairs an id with the Time.time value at or after which the client update removes its
            /// item.
            /// </summary>
            private struct RemovedId
            {
                public NetworkWorldId id;
                public float removalTime;

                public RemovedId(NetworkWorldId id, float removalTime)
                {
                    this.id = id;
                    this.removalTime = removalTime;
                }
            }

            /// <summary>
            /// Pending client-side removals, kept in insertion order.
            /// </summary>
            private List<RemovedId> _removedPlayers;

            /// <summary>
            /// Every live item of type T, whether created on the server or deserialized on a
            /// client.
            /// </summary>
            public List<T> items;

            #region Constructors
            public NetworkWorldConnectionVisibleObjectFactory()
            {
                items = new List<T>();

                _removedPlayers = new List<RemovedId>();
            }
            #endregion

            #region Public Methods
            /// <summary>
            /// Removes due entries and compacts the rest in one pass. For [A due, B, C due, D], A
            /// and C are removed, B moves to slot 0 and D to slot 1, then RemoveRange drops the
            /// last two slots, leaving [B, D].
            /// </summary>
            public override void OnManagerClientUpdate()
            {
                base.OnManagerClientUpdate();

                int removedCount = 0;

                for (int iGlobal = 0; iGlobal < _removedPlayers.Count; iGlobal++)
                {
                    if (Time.time >= _removedPlayers[iGlobal].removalTime)
                    {
                        RemoveItem(_removedPlayers[iGlobal].id.networkObject as T);

                        removedCount++;
                    }
                    else
                    {
                        _removedPlayers[iGlobal - removedCount] = _removedPlayers[iGlobal];
                    }
                }

                if (removedCount > 0)
                {
                    // The survivors were already shifted to the front, so the trailing
                    // removedCount slots are stale copies.
                    _removedPlayers.RemoveRange(_removedPlayers.Count - removedCount, removedCount);
                }
            }

            /// <summary>
            /// Only the object's index is written; the receiver rebuilds the object from it.
            /// </summary>
            public override void SerializeNetworkWorldMonoBehaviour(BitWriter writer, NetworkWorldId monoBehaviour)
            {
                SerializeNetworkWorldMonoBehaviourIndex(writer, monoBehaviour);
            }

            /// <summary>
            /// Builds a fresh T and gives it the sender's owner. It registers the id at the
            /// received index, then adds and activates the item.
            /// </summary>
            public override NetworkWorldId DeserializeNetworkWorldMonoBehaviour(BitReader reader, NetworkTransportConnection owner, float messageDelay)
            {
                int index = DeserializeNetworkWorldMonoBehaviourIndex(reader);

                T monoBehaviour = new T();

                SetIdOwner(monoBehaviour.id, owner);

                AddId(monoBehaviour.id, index);

                AddItem(monoBehaviour);

                return monoBehaviour.id;
            }

            /// <summary>
            /// The id leaves the sorted list at once. The item stays in items until
            /// OnManagerClientUpdate finds Time.time at or past the stored removal time.
            /// </summary>
            public override void ScheduleMonoBehaviourRemoval(NetworkWorldId monoBehaviour, float messageDelay)
            {
                RemoveMonoBehaviourFromSortedList(monoBehaviour);

                // The stored time is the current time minus messageDelay.
                _removedPlayers.Add(new RemovedId(monoBehaviour, Time.time - messageDelay));
            }

            /// <summary>
            /// On clients this only logs and returns; client removal goes through
            /// ScheduleMonoBehaviourRemoval instead.
            /// </summary>
            public override void RemoveMonoBehaviour(NetworkWorldId monoBehaviour)
            {
                if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer == false)
                {
                    Debug.Log("Function Should Only Be Called From Server");

                    return;
                }

                RemoveItem(monoBehaviour.networkObject as T);
            }

            /// <summary>
            /// Returns null on clients, so callers there get no item.
            /// </summary>
            public T CreateItem(NetworkTransportConnection connection)
            {
                if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer == false) return null;

                T item = new T();

                CreateItem(item, connection);

                return item;
            }

            /// <summary>
            /// Registers the item's id with the given connection and then adds and activates it; on
            /// clients nothing happens.
            /// </summary>
            public void CreateItem(T item, NetworkTransportConnection connection)
            {
                if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer == false) return;

                AddId(item.id, connection);

                AddItem(item);
            }

            public void DestroyItem(T item)
            {
                if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer == false)
                {
                    Debug.Log("Not Called From Server");

                    return;
                }

                RemoveId(item.id);
            }
            #endregion

            #region Protected Methods
            /// <summary>
            /// Adding to items before ActivateId keeps the item in the list that the visibility
            /// walk reads.
            /// </summary>
            protected void AddItem(T item)
            {
                items.Add(item);

                item.ActivateId();
            }

            /// <summary>
            /// Drops the item from items and then deactivates its id.
            /// </summary>
            protected void RemoveItem(T item)
            {
                items.Remove(item);

                item.DeactivateId();
            }
            #endregion

        }

        /// <summary>
        /// Computes visibility for all items of type T by walking the factory's item list, with the
        /// same rules as the MonoBehaviour registry.
        /// </summary>
        public class NetworkWorldConnectionVisibleObjectVisibility : NetworkWorldId.NetworkWorldObjectVisibility
        {
            public override void Refresh()
            {

            }

            public override void UpdateConnectionInfo(NetworkWorldConnectionInfo connectionInfo, FiniteList<NetworkWorldId> addedIds, HashSet<NetworkWorldId> visibleIds)
            {
                for (int iGlobal = 0; iGlobal < NetworkWorldConnectionVisibleObject<T>._factory.items.Count; iGlobal++)
                {
                    NetworkWorldId id = NetworkWorldConnectionVisibleObject<T>._factory.items[iGlobal].id;

                    if (id.removed == true) continue;

                    if (NetworkWorldConnectionVisibleObject<T>._factory.items[iGlobal].IsVisibleToConnection(connectionInfo.connection) == true)
                    {
                        if (connectionInfo.visibility.Contains(id) == false)
                        {
                            connectionInfo.visibility.Add(id);

                            addedIds.Add(id);
                        }

                        visibleIds.Add(id);
                    }
                }
            }
        }

        #region Properties
        /// <summary>
        /// Null until InitializeStaticVariables runs and again after DestroyStaticVariables.
        /// </summary>
        protected static List<T> _items
        {
            get
            {
                if (_factory == null) return null;

                return _factory.items;
            }
        }
        #endregion

        #region Static Variables
        private static NetworkWorldConnectionVisibleObjectFactory _factory;

        private static NetworkWorldConnectionVisibleObjectVisibility _visibility;
        #endregion

        #region Static Methods
        /// <summary>
        /// Must run before CreateItem, DestroyItem or any visibility update for T, since those
        /// dereference _factory.
        /// </summary>
        protected static void InitializeStaticVariables()
        {
            _factory = new NetworkWorldConnectionVisibleObjectFactory();

            _visibility = new NetworkWorldConnectionVisibleObjectVisibility();
        }

        protected static void DestroyStaticVariables()
        {
            _factory = null;

            _visibility = null;
        }

        /// <summary>
        /// With the default null connection the item is created with no connection passed to AddId.
        /// </summary>
        protected static T CreateItem(NetworkTransportConnection connection = null)
        {
            return _factory.CreateItem(connection);
        }

        protected static void CreateItem(T item, NetworkTransportConnection connection)
        {
            _factory.CreateItem(item, connection);
        }

        protected static void DestroyItem(T item)
        {
            _factory.DestroyItem(item);
        }
        #endregion

        #region Protected Methods
        protected override NetworkWorldId.NetworkWorldObjectFactory GetStaticFactory()
        {
            return _factory;
        }

        protected override NetworkWorldId.NetworkWorldObjectVisibility GetStaticVisibility()
        {
            return _visibility;
        }
        #endregion
    }

    /// <summary>
    /// Non-generic base carrying the per-instance provider list and visibility test shared by every
    /// NetworkWorldConnectionVisibleObject&lt;T&gt;.
    /// </summary>
    public abstract class NetworkWorldConnectionVisibleObject : NetworkWorldObject
    {
        #region Constructors
        /// <summary>
        /// As with the MonoBehaviour variant, providers exist only on the server, and the list
        /// stays null on clients.
        /// </summary>
        public NetworkWorldConnectionVisibleObject()
        {
            if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer == true)
            {
                _visibilityProviders = new List<INetworkWorldConnectionVisibilityProvider>();
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Server only: the owner always sees the object, and others see it if any provider reports
        /// visible; without providers, non-owners get false.
        /// </summary>
        public override bool IsVisibleToConnection(NetworkTransportConnection connection)
        {
            if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer == false) return false;
            if (id.removed == true) return false;

            if (id.owner == connection) return true;


            bool shouldBeVisible = false;

            for (int iGlobal = 0; iGlobal < _visibilityProviders.Count; iGlobal++)
            {
                if (_visibilityProviders[iGlobal].IsConnectionVisible(connection) == true)
                {
                    shouldBeVisible = true;

                    break;
                }
            }

            return shouldBeVisible;
        }

        public void AddVisibilityProvider(INetworkWorldConnectionVisibilityProvider provider)
        {
            if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer == false) return;

            if (provider == null) return;

            _visibilityProviders.Add(provider);
        }

        public void RemoveVisibilityProvider(INetworkWorldConnectionVisibilityProvider provider)
        {
            if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer == false) return;

            if (provider == null) return;

            _visibilityProviders.Remove(provider);
        }
        #endregion

        #region Variables
        private List<INetworkWorldConnectionVisibilityProvider> _visibilityProviders;
        #endregion
    }
}

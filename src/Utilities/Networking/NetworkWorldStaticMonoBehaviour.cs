/*
 * Gives the static networked objects placed in the scene a shared id registry and a view-square
 * visibility test. OnNetworkWorldCreated builds the visibility helper first and then the factory.
 * The factory's constructor sorts all static objects, registers each id, activates it and puts it
 * on the visibility list. Each connection update then walks that list, reporting ids new to the
 * connection and marking every in-view id as visible. Both helpers are static, so calls that reach
 * them need the network world to exist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utilities.Networking
{
    /// <summary>
    /// NetworkWorldMonoBehaviour placed in the scene on every peer. It is sent to a connection while
    /// its bounds overlap the grid square that connection can see.
    /// </summary>
    public abstract class NetworkWorldStaticMonoBehaviour : NetworkWorldMonoBehaviour
    {
        /// <summary>
        /// Shared by every static object; null before OnNetworkWorldCreated and after
        /// OnNetworkWorldDestroyed.
        /// </summary>
        private static NetworkWorldStaticMonoBehaviourFactory _factory;
        private static NetworkWorldStaticMonoBehaviourVisibility _visibility;

        /// <summary>
        /// Only its x and y extents are tested against a connection's view square; z plays no part.
        /// </summary>
        public abstract Bounds bounds { get; }

        /// <summary>
        /// Where the object stood when it woke; static objects do not move.
        /// </summary>
        protected Vector2 _position;

        protected override void Awake()
        {
            base.Awake();
            // The Vector3 to Vector2 conversion keeps x and y and drops z.
            _position = transform.position;
        }

        /// <summary>
        /// Every static object in the scene must have run Awake before this, as its id is made
        /// there.
        /// </summary>
        public static void OnNetworkWorldCreated()
        {
            // Must run before the factory is built, because the factory constructor adds each
            // object to _visibility, which would otherwise still be null.
            _visibility = new NetworkWorldStaticMonoBehaviourVisibility(Resources.Load<GridVisibilitySettings>("GridVisibilitySettings"));
            _factory = new NetworkWorldStaticMonoBehaviourFactory();
        }

        public static void OnNetworkWorldDestroyed()
        {
            _visibility = null;
            _factory = null;
        }

        public override bool IsVisibleToConnection(NetworkTransportConnection connection)
        {
            // Dereferences the static _visibility, so this throws if the network world has not
            // been created.
            return _visibility.IsMonoBehaviourVisibleToConnection(this, connection);
        }

        /// <summary>
        /// Called after all NetworkWorldStaticMonoBehaviours have been given their ids.
        /// </summary>
        protected virtual void OnActivated()
        {
            // Run by the factory constructor right after the id is registered; an override that
            // does not call base leaves ActivateId uncalled.
            ActivateId();
        }

        protected override NetworkWorldId.NetworkWorldObjectFactory GetStaticFactory()
        {
            return _factory;
        }

        protected override NetworkWorldId.NetworkWorldObjectVisibility GetStaticVisibility()
        {
            return _visibility;
        }

        private class NetworkWorldStaticMonoBehaviourFactory : NetworkWorldId.NetworkWorldObjectFactory
        {
            public NetworkWorldStaticMonoBehaviourFactory()
            {
                // Ids are given in position order, so client and server number them alike.
                NetworkWorldStaticMonoBehaviour[] monoBehaviours =
                    UnityEngine.Object.FindObjectsOfType<NetworkWorldStaticMonoBehaviour>();
                Array.Sort(monoBehaviours, CompareStaticMonoBehaviours);

                for (int i = 0; i < monoBehaviours.Length; i++)
                {
                    // Registered with a null owner; DeserializeNetworkWorldMonoBehaviour can set
                    // one later.
                    AddId(monoBehaviours[i].id, null);
                    monoBehaviours[i].OnActivated();
                    // Puts the object on the list that UpdateConnectionInfo walks for each
                    // connection.
                    _visibility.AddMonoBehaviour(monoBehaviours[i]);
                }
            }

            public override void SerializeNetworkWorldMonoBehaviour(BitWriter writer, NetworkWorldId monoBehaviour)
            {
                // Only a reference is written; the receiver resolves it to its own copy of the
                // scene object.
                NetworkWorldId.SerializeReference(writer, monoBehaviour);
            }

            public override NetworkWorldId DeserializeNetworkWorldMonoBehaviour(BitReader reader, NetworkTransportConnection owner, float messageDelay)
            {
                NetworkWorldId id = NetworkWorldId.DeserializeReference(reader);
                if (id != null)
                {
                    // The connection the message came from becomes the owner; a null read sets no
                    // owner and returns null.
                    SetIdOwner(id, owner);
                }

                return id;
            }

            /// <summary>
            /// Static objects stay in the scene; leaving a connection's view removes nothing.
            /// </summary>
            public override void ScheduleMonoBehaviourRemoval(NetworkWorldId monoBehaviour, float messageDelay)
            {
            }

            /// <summary>
            /// Nothing is destroyed here either; the object stays in the scene.
            /// </summary>
            public override void RemoveMonoBehaviour(NetworkWorldId monoBehaviour)
            {
            }

            /// <summary>
            /// Example: objects at (1,5) and (1,2) tie on x and are ordered by y, so (1,2) comes
            /// first; only when x and y are both equal do the names decide.
            /// </summary>
            private int CompareStaticMonoBehaviours(NetworkWorldStaticMonoBehaviour staticObject0,
                NetworkWorldStaticMonoBehaviour staticObject1)
            {
                Vector3 position0 = staticObject0.transform.position;
                Vector3 position1 = staticObject1.transform.position;
                int value = position0.x.CompareTo(position1.x);
                if (value != 0)
                {
                    return value;
                }

                value = position0.y.CompareTo(position1.y);
                if (value != 0)
                {
                    return value;
                }

                return string.Compare(staticObject0.name, staticObject1.name);
            }
        }

        private class NetworkWorldStaticMonoBehaviourVisibility : NetworkWorldId.NetworkWorldObjectVisibility
        {
            private List<NetworkWorldStaticMonoBehaviour> _monoBehaviours;
            private float _halfViewSize;

            public NetworkWorldStaticMonoBehaviourVisibility(GridVisibilitySettings settings)
            {
                _monoBehaviours = new List<NetworkWorldStaticMonoBehaviour>();
                // The same square the dynamic objects' grid shows: updateRange cells each side of
                // the connection's cell.
                _halfViewSize = (settings.updateRange + 0.5f) * settings.gridSpaceSize;
            }

            public void AddMonoBehaviour(NetworkWorldStaticMonoBehaviour monoBehaviour)
            {
                _monoBehaviours.Add(monoBehaviour);
            }

            public bool IsMonoBehaviourVisibleToConnection(NetworkWorldStaticMonoBehaviour monoBehaviour, NetworkTransportConnection connection)
            {
                // Example: updateRange 2 and gridSpaceSize 10 give _halfViewSize 25, so the view
                // is a 50 by 50 square centred on the position GetPositionForConnection returns.
                // Its z size is unbounded, but only x and y are compared below.
                Bounds view = new Bounds(GetPositionForConnection(connection), new Vector3(_halfViewSize * 2f, _halfViewSize * 2f, float.MaxValue));
                Bounds bounds = monoBehaviour.bounds;
                // Edges count as overlap: bounds whose max.x equals view.min.x are visible.
                return bounds.max.x >= view.min.x && bounds.min.x <= view.max.x &&
                       bounds.max.y >= view.min.y && bounds.min.y <= view.max.y;
            }

            /// <summary>
            /// Nothing is cached to rebuild, since each query works the view out again from the
            /// connection's position.
            /// </summary>
            public override void Refresh()
            {
            }

            public override void UpdateConnectionInfo(NetworkWorldConnectionInfo connectionInfo, FiniteList<NetworkWorldId> addedIds, HashSet<NetworkWorldId> visibleIds)
            {
                for (int i = 0; i < _monoBehaviours.Count; i++)
                {
                    // Out-of-view objects are skipped, so their ids go into neither addedIds nor
                    // visibleIds.
                    if (!_monoBehaviours[i].IsVisibleToConnection(connectionInfo.connection))
                    {
                        continue;
                    }

                    // Only ids new to this connection's visibility set go into addedIds. The set
                    // then keeps them, so a later update does not report them as added again.
                    if (!connectionInfo.visibility.Contains(_monoBehaviours[i].id))
                    {
                        addedIds.Add(_monoBehaviours[i].id);
                        connectionInfo.visibility.Add(_monoBehaviours[i].id);
                    }

                    // Every in-view id goes here, whether it is new or not.
                    visibleIds.Add(_monoBehaviours[i].id);
                }
            }
        }
    }
}

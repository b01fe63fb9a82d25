/*
 * Base for network world objects that every connection sees. OnNetworkWorldCreated builds the
 * shared visibility and then the factory, whose constructor finds every such object in the scene.
 * It sorts them by position and name so client and server add ids in the same order, activates
 * each one, and hands it to the visibility. The visibility marks every object visible to each
 * connection on every update and lists it as added only the first time. These objects travel as
 * references, and removal is a no-op.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Utilities.Networking
{
    /// <summary>
    /// NetworkWorldMonoBehaviour that requires little knowledge about it's current visibility.
    /// </summary>
    public abstract class NetworkWorldAlwaysVisibleMonoBehaviour : NetworkWorldMonoBehaviour
    {
        /// <summary>
        /// Shared by all instances; null outside the created and destroyed calls.
        /// </summary>
        private static NetworkWorldAlwaysVisibleMonoBehaviourFactory _factory;
        private static NetworkWorldAlwaysVisibleMonoBehaviourVisibility _visibility;

        /// <summary>
        /// Captured once in Awake and used only as the sort key, so later movement does not change
        /// id order.
        /// </summary>
        protected Vector2 _position;

        /// <summary>
        /// The visibility must exist first, because the factory constructor adds each object to it.
        /// </summary>
        public static void OnNetworkWorldCreated()
        {
            _visibility = new NetworkWorldAlwaysVisibleMonoBehaviourVisibility();
            _factory = new NetworkWorldAlwaysVisibleMonoBehaviourFactory();
        }

        public static void OnNetworkWorldDestroyed()
        {
            _visibility = null;
            _factory = null;
        }

        protected override void Awake()
        {
            base.Awake();
            // Converting to Vector2 drops z.
            _position = transform.position;
        }
        
        public override bool IsVisibleToConnection(NetworkTransportConnection connection)
        {
            return true;
        }
        
        /// <summary>
        /// Called after all NetworkWorldAlwaysVisibleMonoBehaviour have been deserialized.
        /// </summary>
        protected virtual void OnActivated()
        {
            // Runs from the factory constructor right after this object's id is added, before the
            // next object in sort order is handled.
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

        private class NetworkWorldAlwaysVisibleMonoBehaviourFactory : NetworkWorldId.NetworkWorldObjectFactory
        {
            public NetworkWorldAlwaysVisibleMonoBehaviourFactory()
            {
                // Setup Ids Sorted By Position, Such That We Should Get The Same Result
                // For The Client And Server
                NetworkWorldAlwaysVisibleMonoBehaviour[] monoBehaviours =
                    UnityEngine.Object.FindObjectsOfType<NetworkWorldAlwaysVisibleMonoBehaviour>();
                // Sorted by x, then y, then name; both ends must load the same objects with the
                // same positions and names to agree on ids.
                Array.Sort(monoBehaviours, CompareAlwaysVisibleMonoBehaviours);

                for (int i = 0; i < monoBehaviours.Length; i++)
                {
                    AddId(monoBehaviours[i].id, null);
                    monoBehaviours[i].OnActivated();
                    _visibility.AddMonoBehaviour(monoBehaviours[i]);
                }
            }
            
            public override void SerializeNetworkWorldMonoBehaviour(BitWriter writer, NetworkWorldId monoBehaviour)
            {
                NetworkWorldId.SerializeReference(writer, monoBehaviour);
            }

            public override NetworkWorldId DeserializeNetworkWorldMonoBehaviour(BitReader reader, NetworkTransportConnection owner, float messageDelay)
            {
                NetworkWorldId id = NetworkWorldId.DeserializeReference(reader);
                // A reference that does not resolve returns null with no owner set.
                if (id != null)
                {
                    SetIdOwner(id, owner);
                }

                return id;
            }

            /// <summary>
            /// These objects are never removed per connection, so removal requests do nothing.
            /// </summary>
            public override void ScheduleMonoBehaviourRemoval(NetworkWorldId monoBehaviour, float messageDelay)
            {
            }

            public override void RemoveMonoBehaviour(NetworkWorldId monoBehaviour)
            {
                // Do Nothing...
            }
            
            /// <summary>
            /// Example: (1, 5) sorts before (2, 0) because x decides first; only equal x and y fall
            /// back to the culture-sensitive name comparison.
            /// </summary>
            protected int CompareAlwaysVisibleMonoBehaviours(NetworkWorldAlwaysVisibleMonoBehaviour staticObject0,
                NetworkWorldAlwaysVisibleMonoBehaviour staticObject1)
            {
                int value = staticObject0._position.x.CompareTo(staticObject1._position.x);
                if (value != 0)
                {
                    return value;
                }

                value = staticObject0._position.y.CompareTo(staticObject1._position.y);
                if (value != 0)
                {
                    return value;
                }

                return string.Compare(staticObject0.name, staticObject1.name);
            }
        }

        private class NetworkWorldAlwaysVisibleMonoBehaviourVisibility : NetworkWorldId.NetworkWorldObjectVisibility
        {
            /// <summary>
            /// Every always-visible object activated by the factory.
            /// </summary>
            private List<NetworkWorldAlwaysVisibleMonoBehaviour> _monoBehaviours;
            
            public NetworkWorldAlwaysVisibleMonoBehaviourVisibility()
            {
                _monoBehaviours = new List<NetworkWorldAlwaysVisibleMonoBehaviour>();
            }
            
            public void AddMonoBehaviour(NetworkWorldAlwaysVisibleMonoBehaviour monoBehaviour)
            {
                _monoBehaviours.Add(monoBehaviour);
            }

            public void RemoveMonoBehaviour(NetworkWorldAlwaysVisibleMonoBehaviour monoBehaviour)
            {
                _monoBehaviours.Remove(monoBehaviour);
            }

            public override void Refresh()
            {
                // Do Nothing...
            }

            /// <summary>
            /// On a connection's first update every object goes into addedIds and its visibility
            /// set; later updates add none but still put each id in visibleIds.
            /// </summary>
            public override void UpdateConnectionInfo(NetworkWorldConnectionInfo connectionInfo, FiniteList<NetworkWorldId> addedIds, HashSet<NetworkWorldId> visibleIds)
            {
                for (int i = 0; i < _monoBehaviours.Count; i++)
                {
                    if (!connectionInfo.visibility.Contains(_monoBehaviours[i].id))
                    {
                        addedIds.Add(_monoBehaviours[i].id);
                        connectionInfo.visibility.Add(_monoBehaviours[i].id);
                    }

                    visibleIds.Add(_monoBehaviours[i].id);
                }
            }
        }
    }
}

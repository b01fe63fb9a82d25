/*
 * Pools networked MonoBehaviours per prefab and ties each pooled instance to a network id. On the
 * server, CreateNetworkObjectServer takes an instance from the loader, registers its id with the
 * owning connection and adds it to visibility. Serialization writes the id index and then the
 * recycler index. A client that reads an unknown id takes an instance from that recycler into a
 * pending list, schedules its activation and registers it under the received index. The factory's
 * client update drives the loader, which activates pending instances and deactivates active ones
 * as their scheduled times pass. Client removals are likewise delayed, using the deactivation
 * time.
 */
using System.Collections.Generic;
using Utilities.Recycling;
using UnityEngine;

namespace Utilities.Networking
{
    public abstract class NetworkWorldRecycleableMonoBehaviour : NetworkWorldMonoBehaviour, IRecycleable<NetworkWorldRecycleableMonoBehaviour>
    {
        /// <summary>
        /// Connects NetworkWorldId's factory hooks to the per-prefab loader.
        /// </summary>
        private class NetworkWorldRecycleableMonoBehaviourFactory : NetworkWorldId.NetworkWorldObjectFactory
        {
            protected NetworkWorldRecycleableMonoBehaviourLoader _loader;

            public NetworkWorldRecycleableMonoBehaviourFactory(string path) : base()
            {
                _loader = new NetworkWorldRecycleableMonoBehaviourLoader(path);
            }

            /// <summary>
            /// This is the only shown path that activates client instances waiting in the pending
            /// lists or deactivates scheduled ones.
            /// </summary>
            public override void OnManagerClientUpdate()
            {
                base.OnManagerClientUpdate();

                _loader.UpdatePendingObjects();
            }

            public override void SerializeNetworkWorldMonoBehaviour(BitWriter writer, NetworkWorldId monoBehaviour)
            {
                // The field order, id index then recycler index, must match the reads in
                // DeserializeNetworkWorldMonoBehaviour.
                SerializeNetworkWorldMonoBehaviourIndex(writer, monoBehaviour);

                // The cast assumes every id this factory serializes belongs to a
                // NetworkWorldRecycleableMonoBehaviour.
                NetworkWorldRecycleableMonoBehaviour networkObject = monoBehaviour.networkObject as NetworkWorldRecycleableMonoBehaviour;
                _loader.WriteRecyclerIndex(writer, networkObject);
            }

            public override NetworkWorldId DeserializeNetworkWorldMonoBehaviour(BitReader reader, NetworkTransportConnection owner, float messageDelay)
            {
                int worldIdIndex = DeserializeNetworkWorldMonoBehaviourIndex(reader);

                int recyclerIndex = _loader.ReadRecyclerIndex(reader);

                // return currently active object
                NetworkWorldId worldMonoBehaviour = GetIdWithIndex(worldIdIndex);
                // An id that already exists only has its owner updated; no new instance is taken.
                if (worldMonoBehaviour != null)
                {
                    SetIdOwner(worldMonoBehaviour, owner);
                    return worldMonoBehaviour;
                }

                // An out-of-range recycler index yields null, which is logged, and nothing is
                // registered.
                NetworkWorldRecycleableMonoBehaviour monoBehaviour = _loader.GetObjectPendingActivation(recyclerIndex);
                if (monoBehaviour == null)
                {
                    Debug.Log("Couldn't create dynamic object for recycler index: " + recyclerIndex);
                    return null;
                }

                // The owner is set and activation scheduled before the id is registered under the
                // received index, so later messages find this instance even while it is still
                // pending.
                SetIdOwner(monoBehaviour.id, owner);
                monoBehaviour.ScheduleActivation(messageDelay);

                AddId(monoBehaviour.id, worldIdIndex);

                return monoBehaviour.id;
            }

            public override void ScheduleMonoBehaviourRemoval(NetworkWorldId monoBehaviour, float messageDelay)
            {
                // Only clients schedule a delayed removal here.
                if(NetworkTransportManager.instance.isServer)
                {
                    return;
                }

                // The id leaves the sorted list at once, while the GameObject stays active until
                // its deactivation time.
                RemoveMonoBehaviourFromSortedList(monoBehaviour);

                NetworkWorldRecycleableMonoBehaviour networkObject = monoBehaviour.networkObject as NetworkWorldRecycleableMonoBehaviour;
                networkObject.ScheduleDeactivation(messageDelay);
            }

            public override void RemoveMonoBehaviour(NetworkWorldId monoBehaviour)
            {
                // The instance leaves visibility before it goes back to its recycler.
                NetworkWorldRecycleableMonoBehaviour networkObject = monoBehaviour.networkObject as NetworkWorldRecycleableMonoBehaviour;
                networkObject.RemoveFromVisibility();
                networkObject.recycler.DeactivateObject(networkObject);
            }

            public NetworkWorldRecycleableMonoBehaviour CreateNetworkObjectServer(NetworkWorldRecycleableMonoBehaviour prefab, NetworkTransportConnection connection)
            {
                // Clients get null and no instance is taken.
                if (!NetworkTransportManager.instance.isServer)
                {
                    return null;
                }

                // AddId runs before AddToVisibility, so the id already exists when the subclass
                // adds the instance to visibility.
                NetworkWorldRecycleableMonoBehaviour recycleableMonoBehaviour = _loader.GetObject(prefab);

                AddId(recycleableMonoBehaviour.id, connection);
                recycleableMonoBehaviour.AddToVisibility();

                return recycleableMonoBehaviour;
            }

            public void DestroyNetworkObjectServer(NetworkWorldRecycleableMonoBehaviour monoBehaviour)
            {
                RemoveId(monoBehaviour.id);
            }
        }

        /// <summary>
        /// A single static field shared by every subclass: a later CreateFactory replaces the
        /// factory for all of them, and DestroyFactory clears it for all.
        /// </summary>
        private static NetworkWorldRecycleableMonoBehaviourFactory _factory;
        protected static void CreateFactory(string path)
        {
            _factory = new NetworkWorldRecycleableMonoBehaviourFactory(path);
        }

        protected static void DestroyFactory()
        {
            _factory = null;
        }

        /// <summary>
        /// Valid only between CreateFactory and DestroyFactory, since _factory is null otherwise.
        /// The connection defaults to null.
        /// </summary>
        public static NetworkWorldRecycleableMonoBehaviour CreateNetworkObjectServer(NetworkWorldRecycleableMonoBehaviour prefab, NetworkTransportConnection connection = null)
        {
            return _factory.CreateNetworkObjectServer(prefab, connection);
        }

        public static void DestroyNetworkObjectServer(NetworkWorldRecycleableMonoBehaviour monoBehaviour)
        {
            _factory.DestroyNetworkObjectServer(monoBehaviour);
        }

        /// <summary>
        /// These hold the instance's place in its pool; RemoveMonoBehaviour uses recycler to return
        /// the instance.
        /// </summary>
        public LinkedListNode<NetworkWorldRecycleableMonoBehaviour> node { get; set; }
        public Recycler<NetworkWorldRecycleableMonoBehaviour> recycler { get; set; }

        /// <summary>
        /// -1 means unscheduled. A pending instance with -1 activates on the next update, because
        /// -1 is never greater than Time.time.
        /// </summary>
        private float _activateTime;
        public float activateTime { get { return _activateTime; } }

        /// <summary>
        /// -1 means unscheduled; the active-list check skips negative values, so -1 never triggers
        /// deactivation.
        /// </summary>
        private float _deactivateTime;
        public float deactivateTime { get { return _deactivateTime; } }

        #region MonoBehaviour
        protected override void Awake()
        {
            base.Awake();

            _activateTime = -1f;
            _deactivateTime = -1f;
        }
        #endregion

        #region IRecycleable<NetworkWorldRecycleableMonoBehaviour>
        protected abstract void AddToVisibility();
        protected abstract void RemoveFromVisibility();

        /// <summary>
        /// New pool members start inactive until they are activated.
        /// </summary>
        public virtual void OnAdd()
        {
            gameObject.SetActive(false);
        }

        public virtual void OnActivate()
        {
            gameObject.SetActive(true);
            // Resetting to -1 means a reused instance carries no stale activation time.
            _activateTime = -1f;

            ActivateId();
        }

        public virtual void OnDeactivate()
        {
            gameObject.SetActive(false);
            // Resetting matters: a stale non-negative time would deactivate the instance again
            // right after its next activation.
            _deactivateTime = -1f;

            DeactivateId();
        }
        #endregion

        public void ScheduleActivation(float messageDelay)
        {
            // Example: with Time.time 20, a message delay of 0.1 and a playback delay of 0.2,
            // activation is at 20.1. With a delay of 0 it is 19.9, which is already due.
            _activateTime = Time.time - messageDelay + GetActivateDelay();
        }

        public void ScheduleDeactivation(float messageDelay)
        {
            _deactivateTime = Time.time - messageDelay + GetDeactivateDelay();
        }

        protected override NetworkWorldId.NetworkWorldObjectFactory GetStaticFactory()
        {
            return _factory;
        }

        protected virtual float GetActivateDelay()
        {
            // Local authority or local ownership means no wait; every other instance waits
            // clientPlaybackDelay.
            if(localAuthority)
            {
                return 0f;
            }

            if (localOwner)
            {
                return 0f;
            }

            return NetworkWorld.instance.clientPlaybackDelay;
        }

        protected virtual float GetDeactivateDelay()
        {
            if(localAuthority)
            {
                return 0f;
            }

            if (localOwner)
            {
                return 0f;
            }

            return NetworkWorld.instance.clientPlaybackDelay;
        }
    }

    /// <summary>
    /// Maps prefabs to recyclers and sends recycler indices over the network in a fixed bit width.
    /// </summary>
    public class NetworkWorldRecycleableMonoBehaviourLoader : RecycleableMonoBehaviourLoader<NetworkWorldRecycleableMonoBehaviourRecycler, NetworkWorldRecycleableMonoBehaviour>
    {
        public int networkWorldObjectRecyclerIndexBits { get; protected set; }
        public NetworkWorldRecycleableMonoBehaviourLoader(string path) : base(path)
        {
            // The width comes from the highest recycler index, Length - 1, so peers that load the
            // same recycler list read and write with the same width.
            networkWorldObjectRecyclerIndexBits = BitUtilities.GetBitsForValue((_objectRecyclers.Length - 1));
        }

        #region Write/Read
        /// <summary>
        /// Write the recycler index so this object can be instantiated(if needed) on all people.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="networkObject"></param>
        public virtual void WriteRecyclerIndex(BitWriter writer, NetworkWorldRecycleableMonoBehaviour networkObject)
        {
            // Writes the recycler index that GetRecyclerIndex finds for this instance.
            WriteRecyclerIndex(writer, GetRecyclerIndex(networkObject));
        }

        public virtual void WriteRecyclerIndex(BitWriter writer, int recyclerIndex)
        {
            writer.Write(recyclerIndex, networkWorldObjectRecyclerIndexBits, false);
        }

        public virtual int ReadRecyclerIndex(BitReader reader)
        {
            return reader.ReadInt(networkWorldObjectRecyclerIndexBits, false);
        }

        public virtual void WritePrefab(BitWriter writer, NetworkWorldRecycleableMonoBehaviour networkObject)
        {
            // Writes the prefab's recycler index in the same width, and ReadPrefab maps it back to
            // the prefab.
            WriteRecyclerIndex(writer, GetPrefabRecyclerIndex(networkObject));
        }

        public virtual NetworkWorldRecycleableMonoBehaviour ReadPrefab(BitReader reader)
        {
            return GetObjectPrefab(ReadRecyclerIndex(reader));
        }
        #endregion

        public NetworkWorldRecycleableMonoBehaviour GetObjectPendingActivation(NetworkWorldRecycleableMonoBehaviour objectPrefab)
        {
            // A null or unregistered prefab returns null without touching any recycler.
            if (objectPrefab == null)
            {
                return null;
            }

            int prefabRecyclerIndex;
            if (!_prefabRecyclerIndices.TryGetValue(objectPrefab, out prefabRecyclerIndex))
            {
                return null;
            }

            return _objectRecyclers[prefabRecyclerIndex].AddObjectPendingActivation();
        }

        public NetworkWorldRecycleableMonoBehaviour GetObjectPendingActivation(int recyclerIndex)
        {
            // Guards the index read off the network before it is used on the array.
            if (recyclerIndex < 0 || recyclerIndex >= _objectRecyclers.Length)
            {
                return null;
            }

             return _objectRecyclers[recyclerIndex].AddObjectPendingActivation();
        }

        public void UpdatePendingObjects()
        {
            for (int i = 0; i < _objectRecyclers.Length; i++)
            {
                _objectRecyclers[i].UpdatePendingObjects();
            }
        }

        /// <summary>
        /// Creates one recycler per prefab.
        /// </summary>
        protected override NetworkWorldRecycleableMonoBehaviourRecycler CreateRecycler(NetworkWorldRecycleableMonoBehaviour prefab, int index)
        {
            return new NetworkWorldRecycleableMonoBehaviourRecycler(prefab);
        }
    }

    public class NetworkWorldRecycleableMonoBehaviourRecycler : MonoBehaviourRecycler<NetworkWorldRecycleableMonoBehaviour>
    {
        /// <summary>
        /// Holds instances taken from the pool but not yet activated; they are in neither the
        /// available nor the active set.
        /// </summary>
        protected LinkedList<NetworkWorldRecycleableMonoBehaviour> _objectsPendingActivation;

        public NetworkWorldRecycleableMonoBehaviourRecycler(NetworkWorldRecycleableMonoBehaviour prefab) : base(prefab)
        {
            _objectsPendingActivation = new LinkedList<NetworkWorldRecycleableMonoBehaviour>();
        }

        public NetworkWorldRecycleableMonoBehaviour AddObjectPendingActivation()
        {
            // LinkedList.AddLast with a node throws if that node still belongs to another list, so
            // the node returned here must be detached.
            LinkedListNode<NetworkWorldRecycleableMonoBehaviour> node = GetNextAvailableObjectNode();
            _objectsPendingActivation.AddLast(node);

            return node.Value;
        }

        public void UpdatePendingObjects()
        {
            // First pass: move instances whose time has come to the active list, then call
            // OnActivate.
            LinkedListNode<NetworkWorldRecycleableMonoBehaviour> node = _objectsPendingActivation.First;
            LinkedListNode<NetworkWorldRecycleableMonoBehaviour> next;
            while(node != null)
            {
                next = node.Next;

                if(node.Value.activateTime <= Time.time)
                {
                    _objectsPendingActivation.Remove(node);
                    _activeObjects.AddLast(node);
                    node.Value.OnActivate();
                }

                node = next;
            }

            // Second pass: an instance activated above can already be deactivated here if its
            // deactivation time has passed.
            node = _activeObjects.First;
            while (node != null)
            {
                next = node.Next;

                // The >= 0 check keeps unscheduled instances, which hold -1, from being
                // deactivated on every update.
                if (node.Value.deactivateTime >= 0f && node.Value.deactivateTime <= Time.time)
                {
                    DeactivateObject(node.Value);
                }

                node = next;
            }
        }
    }
}

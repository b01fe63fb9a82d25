/*
 * Keeps one recycler per network prefab, writes and reads prefab choices as fixed-width recycler
 * indices in bit streams, and spawns objects that wait for delayed activation.
 * GetObjectPendingActivation takes an object from a recycler and lists that recycler in
 * _activeRecyclers. UpdatePendingObjects must then be called repeatedly: it advances each listed
 * recycler and drops the ones that have gone idle. The index width depends only on the recycler
 * count, so both ends of a connection need the same count for indices to match.
 */
using Utilities.Recycling;
using UnityEngine;
using Utilities.Extensions;


namespace Utilities.Networking
{
    public class NetworkWorldDynamicMonoBehaviourLoader : RecycleableMonoBehaviourLoader<NetworkWorldDynamicMonoBehaviourRecycler, NetworkWorldDynamicMonoBehaviour>
    {
        /// <summary>
        /// Bit width of every recycler index written or read here, computed from the highest valid
        /// index, _objectRecyclers.Length - 1.
        /// </summary>
        public int networkWorldObjectRecyclerIndexBits { get; protected set; }

        /// <summary>
        /// Recyclers that may hold pending or active objects; only these are advanced by
        /// UpdatePendingObjects.
        /// </summary>
        private FiniteList<NetworkWorldDynamicMonoBehaviourRecycler> _activeRecyclers;


        public NetworkWorldDynamicMonoBehaviourLoader(string path)
            : base(path)
        {
            networkWorldObjectRecyclerIndexBits = BitUtilities.GetBitsForValue(_objectRecyclers.Length - 1);
            // Capacity equals the recycler count, and a recycler is added only when it is not
            // already listed, so it is never listed twice.
            _activeRecyclers = new FiniteList<NetworkWorldDynamicMonoBehaviourRecycler>(_objectRecyclers.Length);
        }

        public virtual void WriteRecyclerIndex(BitWriter writer, NetworkWorldDynamicMonoBehaviour networkObject)
        {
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

        /// <summary>
        /// Sends the index of the recycler for the object's prefab, and ReadPrefab turns that index
        /// back into the prefab.
        /// </summary>
        public virtual void WritePrefab(BitWriter writer, NetworkWorldDynamicMonoBehaviour networkObject)
        {
            WriteRecyclerIndex(writer, GetPrefabRecyclerIndex(networkObject));
        }

        public virtual NetworkWorldDynamicMonoBehaviour ReadPrefab(BitReader reader)
        {
            return GetObjectPrefab(ReadRecyclerIndex(reader));
        }

        public NetworkWorldDynamicMonoBehaviour GetObjectPendingActivation(NetworkWorldDynamicMonoBehaviour objectPrefab)
        {
            if (objectPrefab == null)
            {
                return null;
            }

            int recyclerIndex;
            // A prefab without a recycler yields null instead of a new object.
            if (!_prefabRecyclerIndices.TryGetValue(objectPrefab, out recyclerIndex))
            {
                return null;
            }

            // Checked before the object is taken, because taking it makes hasObjectsToUpdate true.
            if (!_objectRecyclers[recyclerIndex].hasObjectsToUpdate && _activeRecyclers.IndexOf(_objectRecyclers[recyclerIndex]) < 0)
            {
                _activeRecyclers.Add(_objectRecyclers[recyclerIndex]);
            }
            return _objectRecyclers[recyclerIndex].AddObjectPendingActivation();
        }

        public NetworkWorldDynamicMonoBehaviour GetObjectPendingActivation(int recyclerIndex)
        {
            // An index outside the recycler array yields null.
            if (recyclerIndex < 0 || recyclerIndex >= _objectRecyclers.Length)
            {
                return null;
            }

            if (!_objectRecyclers[recyclerIndex].hasObjectsToUpdate && _activeRecyclers.IndexOf(_objectRecyclers[recyclerIndex]) < 0)
            {
                _activeRecyclers.Add(_objectRecyclers[recyclerIndex]);
            }
            return _objectRecyclers[recyclerIndex].AddObjectPendingActivation();
        }

        public void UpdatePendingObjects()
        {
            int recyclersToClear = 0;
            // Kept recyclers are shifted left over dropped ones. Example: with [A, B, C] and B now
            // idle, A stays at 0, B is counted, C moves to 1, and one entry is truncated, leaving
            // [A, C].
            for (int i = 0; i < _activeRecyclers.Count; ++i)
            {
                _activeRecyclers[i].UpdatePendingObjects();
                if (!_activeRecyclers[i].hasObjectsToUpdate)
                {
                    ++recyclersToClear;
                }
                else
                {
                    _activeRecyclers[i - recyclersToClear] = _activeRecyclers[i];
                }
            }

            if (recyclersToClear > 0)
            {
                _activeRecyclers.Truncate(recyclersToClear);
            }
        }

        protected override NetworkWorldDynamicMonoBehaviourRecycler CreateRecycler(NetworkWorldDynamicMonoBehaviour prefab, int index)
        {
            // The index argument is not used; each recycler is built from its prefab alone.
            return new NetworkWorldDynamicMonoBehaviourRecycler(prefab);
        }
    }
}

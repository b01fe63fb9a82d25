using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Utilities.Recycling
{
    /// <summary>
    /// One recycler for each prefab of type T under a Resources path. Prefabs are sorted by name,
    /// so every peer gives each prefab the same recycler index.
    /// </summary>
    public abstract class RecycleableMonoBehaviourLoader<TRecycler, T>
        where TRecycler : MonoBehaviourRecycler<T>
        where T : MonoBehaviour, IRecycleable<T>
    {
        protected TRecycler[] _objectRecyclers;
        protected Dictionary<T, int> _prefabRecyclerIndices;

        public RecycleableMonoBehaviourLoader(string path)
        {
            T[] prefabs = Resources.LoadAll<T>(path).OrderBy(prefab => prefab.name, StringComparer.Ordinal).ToArray();

            _objectRecyclers = new TRecycler[0];
            _prefabRecyclerIndices = new Dictionary<T, int>(prefabs.Length);
            for (int i = 0; i < prefabs.Length; i++)
            {
                AddRecycler(prefabs[i]);
            }
        }

        protected abstract TRecycler CreateRecycler(T prefab, int index);

        protected void AddRecycler(T prefab)
        {
            int index = _objectRecyclers.Length;
            Array.Resize(ref _objectRecyclers, index + 1);
            _objectRecyclers[index] = CreateRecycler(prefab, index);
            _prefabRecyclerIndices.Add(prefab, index);
        }

        /// <summary>
        /// An active copy of the prefab, or null for a prefab not loaded.
        /// </summary>
        public virtual T GetObject(T prefab)
        {
            int index = GetPrefabRecyclerIndex(prefab);
            return index < 0 ? null : _objectRecyclers[index].ActivateObject();
        }

        public int GetRecyclerIndex(T instance)
        {
            var recycler = instance.recycler as MonoBehaviourRecycler<T>;
            return recycler == null ? -1 : GetPrefabRecyclerIndex(recycler.prefab);
        }

        public int GetPrefabRecyclerIndex(T prefab)
        {
            int index;
            if (prefab == null || !_prefabRecyclerIndices.TryGetValue(prefab, out index))
            {
                return -1;
            }
            return index;
        }

        public T GetObjectPrefab(int index)
        {
            if (index < 0 || index >= _objectRecyclers.Length)
            {
                return null;
            }
            return _objectRecyclers[index].prefab;
        }
    }

    /// <summary>
    /// Loader for local objects: a prefab not found under the path gets a recycler when first
    /// asked for, since its index is never sent to other peers.
    /// </summary>
    public class RecycleableMonoBehaviourLoader<T> : RecycleableMonoBehaviourLoader<MonoBehaviourRecycler<T>, T>
        where T : MonoBehaviour, IRecycleable<T>
    {
        public RecycleableMonoBehaviourLoader(string path) : base(path)
        {
        }

        protected override MonoBehaviourRecycler<T> CreateRecycler(T prefab, int index)
        {
            return new MonoBehaviourRecycler<T>(prefab);
        }

        public override T GetObject(T prefab)
        {
            if (prefab != null && GetPrefabRecyclerIndex(prefab) < 0)
            {
                AddRecycler(prefab);
            }
            return base.GetObject(prefab);
        }
    }
}

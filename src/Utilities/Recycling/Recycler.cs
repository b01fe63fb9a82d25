using System.Collections.Generic;

namespace Utilities.Recycling
{
    /// <summary>
    /// Pool of reusable objects. Active objects are kept in activation order; deactivated ones wait
    /// in the pool until they are activated again. With a maximum object count, activating at the
    /// cap reuses the oldest active object.
    /// </summary>
    public abstract class Recycler<T> where T : class, IRecycleable<T>
    {
        protected LinkedList<T> _activeObjects;
        protected LinkedList<T> _inactiveObjects;
        protected int _objectCount;
        protected int _maxObjectCount;

        public int activeObjects { get { return _activeObjects.Count; } }
        public LinkedListNode<T> firstActiveNode { get { return _activeObjects.First; } }
        public LinkedListNode<T> lastActiveNode { get { return _activeObjects.Last; } }
        public T firstActiveObject { get { return _activeObjects.First == null ? null : _activeObjects.First.Value; } }
        public T lastActiveObject { get { return _activeObjects.Last == null ? null : _activeObjects.Last.Value; } }

        protected Recycler(int maxObjectCount = int.MaxValue)
        {
            _activeObjects = new LinkedList<T>();
            _inactiveObjects = new LinkedList<T>();
            _maxObjectCount = maxObjectCount;
        }

        public T ActivateObject()
        {
            LinkedListNode<T> node = GetNextAvailableObjectNode();
            _activeObjects.AddLast(node);
            node.Value.OnActivate();
            return node.Value;
        }

        /// <summary>
        /// Activates an object placed right after the given active node, or first when it is null.
        /// </summary>
        public T ActivateObject(LinkedListNode<T> after)
        {
            LinkedListNode<T> node = GetNextAvailableObjectNode();
            // At the cap the reused object may be the one given, which has then left the list.
            if (after == null || after.List != _activeObjects)
            {
                _activeObjects.AddFirst(node);
            }
            else
            {
                _activeObjects.AddAfter(after, node);
            }
            node.Value.OnActivate();
            return node.Value;
        }

        /// <summary>
        /// Takes the object out of whichever list holds it (the active list or a subclass's) and
        /// returns it to the pool. An object already in the pool is left alone.
        /// </summary>
        public void DeactivateObject(T obj)
        {
            LinkedListNode<T> node = obj.node;
            if (node.List == _inactiveObjects)
            {
                return;
            }

            if (node.List != null)
            {
                node.List.Remove(node);
            }
            _inactiveObjects.AddLast(node);
            obj.OnDeactivate();
        }

        public void DeactivateAll()
        {
            while (_activeObjects.First != null)
            {
                DeactivateObject(_activeObjects.First.Value);
            }
        }

        /// <summary>
        /// A node in no list, holding a pooled object or a newly created one.
        /// </summary>
        protected LinkedListNode<T> GetNextAvailableObjectNode()
        {
            if (_inactiveObjects.Count == 0)
            {
                if (_objectCount >= _maxObjectCount && _activeObjects.Count > 0)
                {
                    DeactivateObject(_activeObjects.First.Value);
                }
                else
                {
                    AddObject();
                }
            }

            LinkedListNode<T> node = _inactiveObjects.Last;
            _inactiveObjects.RemoveLast();
            return node;
        }

        protected void AddObject()
        {
            T obj = CreateObject();
            obj.node = new LinkedListNode<T>(obj);
            obj.recycler = this;
            ++_objectCount;
            _inactiveObjects.AddLast(obj.node);
            obj.OnAdd();
        }

        protected abstract T CreateObject();
    }
}

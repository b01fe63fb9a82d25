/*
 * Keeps the number of clones of a template under this transform equal to an int provider's value,
 * adding or removing them at the end.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UIDesigner
{
    public abstract class ObjectInstantiatorAttachment<T> : MonoBehaviour where T : MonoBehaviour
    {
        [SerializeField] protected IntProviderReference _count;
        [SerializeField] protected T _objectReference;
        
        protected List<T> _objects;
        public new Transform transform { get; private set; }
        
        protected virtual void Awake()
        {
            transform = GetComponent<Transform>();
            _objects = new List<T>();
        }

        protected virtual void Start()
        {
            // Subscribed in Start, after Awake has created the list that OnCountChanged uses.
            _count.AddValueChangedListener(OnCountChanged, true);
        }

        protected virtual void OnDestroy()
        {
            _count.RemoveValueChangedListener(OnCountChanged);
        }

        protected abstract void OnObjectCreated(T createdObject, int index);

        private void OnCountChanged()
        {
            int count = _count.value;

            while (count < _objects.Count)
            {
                Destroy(_objects[_objects.Count - 1].gameObject);
                _objects.RemoveAt(_objects.Count - 1);
            }

            while (count > _objects.Count)
            {
                T obj = Instantiate(_objectReference);
                // The index passed is the count before adding, so growing from 2 to 4 creates 2
                // then 3; subclasses see the clone before it is reparented.
                OnObjectCreated(obj, _objects.Count);
                // Passing false keeps the clone's local layout rather than its world position.
                obj.transform.SetParent(transform, false);
                _objects.Add(obj);
            }
        }
    }
}

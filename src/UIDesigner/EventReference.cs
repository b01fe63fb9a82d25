/*
 * Points, via a serialized list object and event name, to an Event in a list provider. It resolves
 * the Event on first use through value, Send, AddListener or RemoveListener, then caches it. Each
 * operation does nothing when resolution gave no event.
 */
using System;
using UnityEngine;

namespace UIDesigner
{
    [Serializable]
    public class EventReference
    {
        /// <summary>
        /// Serialized as a plain Object so either a scene component or an asset can be assigned; it
        /// is used as an IEventListProvider.
        /// </summary>
        [SerializeField]
        private UnityEngine.Object _list;
        [SerializeField]
        private string _name;
        private Event _value;
        /// <summary>
        /// Set on the first resolve, so the lookup runs once per reference.
        /// </summary>
        private bool _initialized;

        public Event value
        {
            get
            {
                if (!_initialized)
                {
                    Initialize();
                }

                return _value;
            }
        }

        public void Send()
        {
            if (!_initialized)
            {
                Initialize();
            }

            if (_value != null)
            {
                _value.Send();
            }
        }

        public void AddListener(Action listener)
        {
            if (!_initialized)
            {
                Initialize();
            }

            if (_value != null)
            {
                _value.listeners += listener;
            }
        }

        public void RemoveListener(Action listener)
        {
            if (!_initialized)
            {
                Initialize();
            }

            if (_value != null)
            {
                _value.listeners -= listener;
            }
        }

        private void Initialize()
        {
            // Marked before the lookup, so a missing list or name is cached as null and not looked
            // up again.
            _initialized = true;

            if (_list != null)
            {
                // Uses the provider's name indexer, which returns null for an empty or unknown
                // name.
                _value = (_list as IEventListProvider).events[_name];
            }
        }
    }
}

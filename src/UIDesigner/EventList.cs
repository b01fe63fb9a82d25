/*
 * Defines a named event with multicast listeners and a serializable list of such events. After
 * Unity deserializes the list, it builds a name-to-event lookup. Events can then be found by name
 * through the dictionary or by position through the array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIDesigner
{
    [Serializable]
    public class Event
    {
        [SerializeField]
        private string _name;

        /// <summary>
        /// Listeners are not serialized, so they exist only at runtime.
        /// </summary>
        public event Action listeners;

        public string name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// With no listeners attached, Send does nothing.
        /// </summary>
        public void Send()
        {
            if (listeners != null)
            {
                listeners();
            }
        }
    }

    [Serializable]
    public class EventList : ISerializationCallbackReceiver
    {
        [SerializeField]
        private Event[] _events;
        /// <summary>
        /// Filled only in OnAfterDeserialize; name lookups depend on that having run.
        /// </summary>
        private Dictionary<string, Event> _organizedMessages;

        public Event this[string name]
        {
            get
            {
                Event result;

                // A null or empty name, or a name not in the index, gives null.
                if (!string.IsNullOrEmpty(name) && _organizedMessages.TryGetValue(name, out result))
                {
                    return result;
                }

                return null;
            }
        }

        public Event this[int index]
        {
           
            get
            {
                // Any index outside 0 to count minus 1, such as -1 or count, gives null instead of
                // throwing.
                if (index < 0 || index >= _events.Length)
                {
                    return null;
                }

                return _events[index];
            }
        }

        public int count
        {
            get
            {
                // A null array counts as zero events.
                if (_events == null)
                {
                    return 0;
                }
                else
                {
                    return _events.Length;
                }
            }
        }

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize()
        {
            // The existing dictionary is cleared and reused, so a second deserialization does not
            // keep stale names.
            if (_organizedMessages == null)
            {
                _organizedMessages = new Dictionary<string, Event>();
            }
            else
            {
                _organizedMessages.Clear();
            }

            for (int i = 0; i < _events.Length; i++)
            {
                // Events with an empty name are left out of the index and can be reached only by
                // index.
                if (!string.IsNullOrEmpty(_events[i].name))
                {
                    // With duplicate names the first event wins; later ones stay reachable by
                    // index only.
                    if (!_organizedMessages.ContainsKey(_events[i].name))
                    {
                        _organizedMessages.Add(_events[i].name, _events[i]);
                    }
                }
            }
        }
    }
}

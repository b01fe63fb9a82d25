/*
 * Loads every EventListScriptableObject found in Resources and indexes the lists by asset name.
 * Lookups then return a list by name, or null when the name is missing or empty.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UIDesigner
{
    public class EventListCollection
    {
        private Dictionary<string, EventListScriptableObject> _lists;
        public EventListScriptableObject this[string name]
        {
            get
            {
                EventListScriptableObject result;

                // Null or empty names return null without touching the dictionary.
                if (!string.IsNullOrEmpty(name) && _lists.TryGetValue(name, out result))
                {
                    return result;
                }

                return null;
            }
        }

        public EventListCollection()
        {
            // An empty path loads matching assets from all Resources folders; the dictionary is
            // sized to that count.
            EventListScriptableObject[] eventLists = Resources.LoadAll<EventListScriptableObject>("");
            _lists = new Dictionary<string, EventListScriptableObject>(eventLists.Length);

            for (int i = 0; i < eventLists.Length; i++)
            {
                // When two assets share a name, the first one loaded is kept and each later one
                // logs a warning and is skipped.
                if (!_lists.ContainsKey(eventLists[i].name))
                {
                    _lists.Add(eventLists[i].name, eventLists[i]);
                }
                else
                {
                    Debug.LogWarning("Duplicate Message Collection: " + eventLists[i].name);
                }
            }
        }
    }
}

/*
 * An asset that holds an event list and offers one collection of all such assets found in
 * Resources.
 */
using UnityEngine;

namespace UIDesigner
{
    [CreateAssetMenu(fileName = "EventList", menuName = "UI Designer/Event List")]
    public class EventListScriptableObject : ScriptableObject, IEventListProvider
    {
        /// <summary>
        /// Shared by all instances; built on first access of eventLists and reused after that, so
        /// Resources is scanned once.
        /// </summary>
        private static EventListCollection _eventLists;
        [SerializeField]
        protected EventList _events;

        public static EventListCollection eventLists
        {
            get
            {
                if (_eventLists == null)
                {
                    // Lazy creation defers the Resources load until some code asks for the
                    // collection.
                    _eventLists = new EventListCollection();
                }

                return _eventLists;
            }
        }

        public EventList events
        {
            get
            {
                return _events;
            }
        }
    }
}

/*
 * A scene component that provides an inspector-authored event list, so event references can point
 * to a GameObject instead of an asset.
 */
using UnityEngine;

namespace UIDesigner
{
    [AddComponentMenu("UI Designer/Attachments/Event List")]
    public class EventListComponent : MonoBehaviour, IEventListProvider
    {
        [SerializeField]
        protected EventList _events;
        public EventList events
        {
            get
            {
                return _events;
            }
        }
    }
}

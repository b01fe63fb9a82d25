/*
 * Groups an id's message handlers by delivery type, so they can be looked up per delivery type or
 * replayed and cleared together. A dictionary keyed through the supplied comparer holds one
 * handler list per type. A parallel list records each delivery type once, in the order it was
 * first registered. Replay and clear walk that list, so handlers run grouped by type in
 * first-registration order, and in insertion order within a type.
 */
using System.Collections.Generic;
using Utilities.Recycling;

namespace Utilities.Networking
{
    public class NetworkWorldIdMessageHandlerCollection
    {
        protected Dictionary<NetworkDeliveryType, List<NetworkWorldIdMessageHandler>> _messageHandlers;
        protected List<NetworkDeliveryType> _supportedNetworkDeliveryTypes;

        public NetworkWorldIdMessageHandlerCollection(QosEqualityComparer comparer)
        {
            // The comparer decides which delivery types count as the same key, and so which list a
            // handler joins.
            _messageHandlers = new Dictionary<NetworkDeliveryType, List<NetworkWorldIdMessageHandler>>(comparer);
            // The capacity of ten is only a starting size; the list grows as needed.
            _supportedNetworkDeliveryTypes = new List<NetworkDeliveryType>(10);
        }

        public void AddMessageHandler(NetworkWorldIdMessageHandler handler)
        {
            List<NetworkWorldIdMessageHandler> handlers;
            if(!_messageHandlers.TryGetValue(handler.NetworkDeliveryType, out handlers))
            {
                handlers = new List<NetworkWorldIdMessageHandler>();
                _messageHandlers.Add(handler.NetworkDeliveryType, handlers);
            }

            handlers.Add(handler);
        
            // A linear Contains is enough because each type is added only once and the list stays
            // short.
            if(!_supportedNetworkDeliveryTypes.Contains(handler.NetworkDeliveryType))
            {
                _supportedNetworkDeliveryTypes.Add(handler.NetworkDeliveryType);
            }
        }

        public List<NetworkWorldIdMessageHandler> GetMessageHandlerList(NetworkDeliveryType type)
        {
            List<NetworkWorldIdMessageHandler> handlers;
            if(!_messageHandlers.TryGetValue(type, out handlers))
            {
                // Returns null rather than an empty list for a type with no handlers, so callers
                // must check.
                return null;
            }
            return handlers;
        }

        public void ReplayMessages()
        {
            for (int i = 0; i < _supportedNetworkDeliveryTypes.Count; i++)
            {
                // The indexer cannot miss: every type in the list got its dictionary entry in
                // AddMessageHandler.
                ReplayMessages(_messageHandlers[_supportedNetworkDeliveryTypes[i]]);
            }
        }

        public void ClearQueuedMessages()
        {
            for (int i = 0; i < _supportedNetworkDeliveryTypes.Count; i++)
            {
                ClearQueuedMessages(_messageHandlers[_supportedNetworkDeliveryTypes[i]]);
            }
        }

        protected void ReplayMessages(List<NetworkWorldIdMessageHandler> handlers)
        {
            for (int i = 0; i < handlers.Count; i++)
            {
                handlers[i].ReplayMessages();
            }
        }

        protected void ClearQueuedMessages(List<NetworkWorldIdMessageHandler> handlers)
        {
            for (int i = 0; i < handlers.Count; i++)
            {
                handlers[i].ClearQueuedMessages();
            }
        }
    }
}

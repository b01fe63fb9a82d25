/*
 * An abstract message handler bound to one NetworkWorldId. The constructor reads the subclass's
 * message attribute to learn the recipient type and delivery type. It registers the handler with
 * the id only when that attribute exists. Subclasses supply the queueing, the read and write
 * paths, and the replay.
 */
using Utilities.Recycling;

namespace Utilities.Networking
{
    public abstract class NetworkWorldIdMessageHandler
    {
        public abstract bool hasQueuedMessages { get; }

        public NetworkWorldObjectMessageRecipientType recipientType { get; protected set; }
        public NetworkDeliveryType NetworkDeliveryType { get; protected set; }

        public NetworkWorldId networkMonoBehaviour { get; protected set; }

        public NetworkWorldIdMessageHandler(NetworkWorldId id)
        {
            networkMonoBehaviour = id;

            // This is a virtual call from the base constructor, so it runs before the derived
            // constructor body and must not depend on derived fields.
            var attribute = GetMessageAttribute();
            if (attribute != null)
            {
                recipientType = attribute.recipientType;
                NetworkDeliveryType = attribute.NetworkDeliveryType;
            }
            else
            {
                // Without the attribute, the handler is never added to the id, and its recipient
                // and delivery types keep their defaults.
                return;
            }
            
            id.AddMessageHandler(this);
        }

        #region OBSOLETE
        public abstract void ClearQueuedMessages();
        public abstract void ReplayMessages();
        #endregion

        #region Read/Write
        public abstract void WriteMessages(BitWriter writer, NetworkTransportConnection connection);
        public abstract void ReadMessages(BitReader reader, NetworkTransportConnection connection, float messageDelay);
        #endregion

        #region IRecycleable
        protected abstract NetworkWorldObjectMessageAttribute GetMessageAttribute();
        #endregion
    }
}

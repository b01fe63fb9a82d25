/*
 * Class-only, non-inherited attribute that stores a recipient type and a delivery type for a
 * message class; the constructor copies both arguments into its public fields for code that reads
 * the attribute.
 */
using System;

namespace Utilities.Networking
{
    /// <summary>
    /// Decorates classes needed to send a cullable message
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class NetworkWorldObjectMessageAttribute : Attribute
    {
        public NetworkWorldObjectMessageRecipientType recipientType;
        public NetworkDeliveryType NetworkDeliveryType;

        public NetworkWorldObjectMessageAttribute(NetworkWorldObjectMessageRecipientType recipientType, NetworkDeliveryType NetworkDeliveryType)
        {
            this.recipientType = recipientType;
            this.NetworkDeliveryType = NetworkDeliveryType;
        }
    }
}

using System;

namespace Utilities.Networking
{
    /// <summary>
    /// Marks a transport message class and gives its delivery type; classes without it get no id.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class NetworkTransportMessageAttribute : Attribute
    {
        public NetworkDeliveryType deliveryType;

        public NetworkTransportMessageAttribute(NetworkDeliveryType deliveryType)
        {
            this.deliveryType = deliveryType;
        }
    }
}

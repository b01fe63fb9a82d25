using System;

namespace Utilities.Networking.Internal
{
    /// <summary>
    /// Which side writes a message type; the other side reads it.
    /// </summary>
    public enum NetworkTransportMessageIOType
    {
        WriteClientReadServer,
        WriteServerReadClient
    }

    /// <summary>
    /// Put on a message base class; its subclasses inherit it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class NetworkTransportMessageIOTypeAttribute : Attribute
    {
        public NetworkTransportMessageIOType type;

        public NetworkTransportMessageIOTypeAttribute(NetworkTransportMessageIOType type)
        {
            this.type = type;
        }
    }
}

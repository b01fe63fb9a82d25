namespace Utilities.Networking
{
    /// <summary>
    /// Vars that each client needs to know upon joining the server.
    /// IE. Which ability cooldowns are enabled.
    /// </summary>
    public abstract class NetworkTransportManagerServerVars
    {
        /// <summary>
        /// Subclasses must read exactly what they write, in the same order and bit widths.
        /// </summary>
        public abstract void SerializeVars(BitWriter writer);
        public abstract void DeserializeVars(BitReader reader);
    }
}

namespace Utilities.Networking.Internal
{
    /// <summary>
    /// Base of every transport message. Each instance registers with the transport when built; one
    /// built before the transport is initialised is registered by Initialize.
    /// </summary>
    public abstract class NetworkTransportMessage
    {
        public NetworkTransportMessageInfo info { get; internal set; }
        public bool valid { get { return info != null; } }

        protected virtual bool _logDebugData { get { return false; } }

        protected NetworkTransportMessage()
        {
            info = NetworkTransportManager.instance.RegisterMessage(this);
        }

        public void OnDataSent(BitWriter writer, NetworkTransportConnection connection)
        {
            WriteValues(writer, connection);
        }

        public void OnDataReceived(BitReader reader, NetworkTransportConnection connection)
        {
            ReadValues(reader, connection);
            OnValuesRead(connection);
        }

        /// <summary>
        /// Runs after ReadValues; the generic bases hand the message to their callback here.
        /// </summary>
        protected virtual void OnValuesRead(NetworkTransportConnection connection)
        {
        }

        protected abstract void WriteValues(BitWriter writer, NetworkTransportConnection connection);
        protected abstract void ReadValues(BitReader reader, NetworkTransportConnection connection);
    }
}

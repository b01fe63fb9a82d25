/*
 * Keeps per-world registries for strings and for user ids, both sized by the world's dynamic
 * object cap. The world creates and destroys them through NetworkWorld. While they exist, server
 * connection events add and remove each connection's entries. Strings go through the string
 * registry as they are. User ids are hex strings stored as longs, which usually takes fewer bits
 * than the text.
 */
namespace Utilities.Networking
{
    public static class NetworkWorldStringRegistry
    {
        private static NetworkStringRegistry _registry;
        private static NetworkLongRegistry _userIdRegistry;

        #region Creation
        public static void OnNetworkWorldCreated()
        {
            // Relies on NetworkWorld.Awake having set maxDynamicObjects before calling here.
            _registry = new NetworkStringRegistry(NetworkWorld.instance.maxDynamicObjects);
            _userIdRegistry = new NetworkLongRegistry(NetworkWorld.instance.maxDynamicObjects);

            NetworkTransportManager.onConnectionCreatedServer += OnConnectionCreatedServer;
            NetworkTransportManager.onConnectionDestroyedServer += OnConnectionDestroyedServer;
        }

        public static void OnNetworkWorldDestroyed()
        {
            // The handlers are unsubscribed before the registries are nulled, so no connection
            // callback reaches a null registry.
            NetworkTransportManager.onConnectionCreatedServer -= OnConnectionCreatedServer;
            NetworkTransportManager.onConnectionDestroyedServer -= OnConnectionDestroyedServer;

            _registry = null;
            _userIdRegistry = null;
        }
        #endregion

        #region Write
        public static void WriteString(BitWriter writer, NetworkTransportConnection connection, int valueId, string value)
        {
            _registry.WriteValue(writer, connection, valueId, value);
        }

        public static string ReadString(BitReader reader, int valueId)
        {
            return _registry.ReadValue(reader, valueId);
        }
        #endregion

        #region Write
        /// <summary>
        /// Variation of WriteString that better uses bits when sending large FB userIds
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="connection"></param>
        /// <param name="valueId"></param>
        /// <param name="value"></param>
        public static void WriteUserId(BitWriter writer, NetworkTransportConnection connection, int valueId, string value)
        {
            long longValue;
            if(!string.IsNullOrEmpty(value))
            {
                // Parsed as hex: "1A" becomes 26 and reads back as "1A". Case and leading zeros
                // are not kept, so "0a" reads back as "A". Text that is not hex throws a
                // FormatException, and more than 16 hex digits throws an OverflowException.
                longValue = long.Parse(value, System.Globalization.NumberStyles.HexNumber);
            }
            else
            {
                // A null or empty id is sent as 0 and reads back as "0", not as an empty string.
                longValue = 0;
            }
            _userIdRegistry.WriteValue(writer, connection, valueId, longValue);
        }

        public static string ReadUserId(BitReader reader, int valueId)
        {
            return _userIdRegistry.ReadValue(reader, valueId).ToString("X");
        }
        #endregion

        #region Callbacks
        private static void OnConnectionCreatedServer(NetworkTransportConnection connection)
        {
            _registry.AddConnection(connection);
            _userIdRegistry.AddConnection(connection);
        }

        private static void OnConnectionDestroyedServer(NetworkTransportConnection connection, string error)
        {
            _registry.RemoveConnection(connection);
            _userIdRegistry.RemoveConnection(connection);
        }
        #endregion
    }
}

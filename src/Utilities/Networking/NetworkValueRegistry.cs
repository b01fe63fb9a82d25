/*
 * Caches values by slot so an unchanged value costs one bit on the wire. The writer keeps one
 * array of last-sent values per connection id, created by AddConnection and dropped by
 * RemoveConnection; the reader keeps a single array of last-read values. Every value goes out as a
 * changed flag followed, when set, by the value from the subclass's Write, and ReadValue mirrors
 * this with Read. Reader and writer must use the same slot ids, each below capacity.
 */
using System.Collections.Generic;

namespace Utilities.Networking
{
    /// <summary>
    /// Sends a value per slot only when it differs from the last one sent to that connection; the
    /// reader keeps the last value read per slot. Only for reliable, ordered messages.
    /// </summary>
    public abstract class NetworkValueRegistry<T>
    {
        private int _capacity;
        private Dictionary<int, T[]> _sentValues;
        private T[] _readValues;

        public NetworkValueRegistry(int capacity)
        {
            _capacity = capacity;
            _sentValues = new Dictionary<int, T[]>();
            // Slots start at default(T), so a slot never sent reads back as null or 0.
            _readValues = new T[capacity];
        }

        public void AddConnection(NetworkTransportConnection connection)
        {
            // A fresh array starts every slot at default(T), so a first value equal to it, such as
            // 0, is sent as just the flag, which matches the reader's default. Adding a connection
            // again clears its cache.
            _sentValues[connection.id] = new T[_capacity];
        }

        public void RemoveConnection(NetworkTransportConnection connection)
        {
            _sentValues.Remove(connection.id);
        }

        /// <summary>
        /// A connection the registry does not know is sent the value every time.
        /// </summary>
        public void WriteValue(BitWriter writer, NetworkTransportConnection connection, int valueId, T value)
        {
            T[] sentValues;
            if (connection != null && _sentValues.TryGetValue(connection.id, out sentValues))
            {
                // Sending 5 to slot 2 twice writes true and 5, then only false.
                if (EqualityComparer<T>.Default.Equals(sentValues[valueId], value))
                {
                    writer.Write(false);
                    return;
                }
                sentValues[valueId] = value;
            }
            writer.Write(true);
            Write(writer, value);
        }

        public T ReadValue(BitReader reader, int valueId)
        {
            if (reader.ReadBool())
            {
                // The slot changes only when the flag is set; otherwise the previously read value
                // comes back.
                _readValues[valueId] = Read(reader);
            }
            return _readValues[valueId];
        }

        protected abstract void Write(BitWriter writer, T value);
        protected abstract T Read(BitReader reader);
    }

    public class NetworkStringRegistry : NetworkValueRegistry<string>
    {
        public NetworkStringRegistry(int capacity) : base(capacity)
        {
        }

        protected override void Write(BitWriter writer, string value)
        {
            writer.Write(value);
        }

        protected override string Read(BitReader reader)
        {
            return reader.ReadString();
        }
    }

    public class NetworkLongRegistry : NetworkValueRegistry<long>
    {
        public NetworkLongRegistry(int capacity) : base(capacity)
        {
        }

        protected override void Write(BitWriter writer, long value)
        {
            writer.Write(value);
        }

        protected override long Read(BitReader reader)
        {
            return reader.ReadLong();
        }
    }
}

using UnityEngine;

namespace Utilities.Networking
{
    /// <summary>
    /// One ENet peer seen from this side, with its round trip time.
    /// </summary>
    public class Connection
    {
        /// <summary>
        /// The peer's slot on the host; it is reused by a later peer once this one is gone.
        /// </summary>
        public int id { get; protected set; }
        public ENet.Peer peer { get; protected set; }
        /// <summary>
        /// Round trip time in milliseconds.
        /// </summary>
        public int ping { get; set; }

        public Connection(ENet.Peer peer)
        {
            this.peer = peer;
            id = (int)peer.ID;
        }

        /// <summary>
        /// Writes how long, in milliseconds, a message takes to reach the other side: half the
        /// round trip.
        /// </summary>
        public void WriteRemoteDelay(BitWriter writer)
        {
            writer.Write((ushort)Mathf.Clamp(ping / 2, 0, ushort.MaxValue));
        }

        public int ReadRemoteDelay(BitReader reader)
        {
            return reader.ReadUShort();
        }
    }
}

/*
 * A pooled per-connection record holding visibility info and the set of owned object indices. The
 * two collections are created once in the constructor and reused. Deactivation empties them and
 * drops the connection, so a recycled instance starts blank.
 */
using System.Collections.Generic;
using Utilities.Recycling;

namespace Utilities.Networking
{
    public class NetworkWorldConnectionInfo : RecycleableObject<NetworkWorldConnectionInfo>
    {
        public NetworkWorldConnectionVisiblityInfo visibility { get; protected set; }
        /// <summary>
        /// A set, so an index added twice is stored once.
        /// </summary>
        public HashSet<int> ownedObjectIndices { get; protected set; }

        public NetworkTransportConnection connection;

        public NetworkWorldConnectionInfo()
        {
            visibility = new NetworkWorldConnectionVisiblityInfo();
            ownedObjectIndices = new HashSet<int>();
        }

        #region IRecycleable<NetworkWorldConnectionInfo>
        public override void OnDeactivate()
        {
            base.OnDeactivate();

            connection = null;
            ownedObjectIndices.Clear();
            visibility.Clear();
        }
        #endregion
    }
}

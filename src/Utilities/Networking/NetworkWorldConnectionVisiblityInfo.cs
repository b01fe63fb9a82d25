using System.Collections.Generic;

namespace Utilities.Networking
{
    /// <summary>
    /// The ids one connection has been sent and not yet told to remove, in the order they were
    /// added.
    /// </summary>
    public class NetworkWorldConnectionVisiblityInfo
    {
        private List<NetworkWorldId> _ids;
        private HashSet<NetworkWorldId> _idSet;

        public int visibleObjects { get { return _ids.Count; } }

        public NetworkWorldId this[int index] { get { return _ids[index]; } }

        public NetworkWorldConnectionVisiblityInfo()
        {
            _ids = new List<NetworkWorldId>();
            // Compared by reference: ids without an index share index -1.
            _idSet = new HashSet<NetworkWorldId>();
        }

        public bool Contains(NetworkWorldId id)
        {
            return _idSet.Contains(id);
        }

        public void Add(NetworkWorldId id)
        {
            if (_idSet.Add(id))
            {
                _ids.Add(id);
            }
        }

        public void Remove(NetworkWorldId id)
        {
            if (_idSet.Remove(id))
            {
                _ids.Remove(id);
            }
        }

        public void Clear()
        {
            _ids.Clear();
            _idSet.Clear();
        }
    }
}

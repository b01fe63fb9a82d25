namespace Utilities
{
    /// <summary>
    /// Hands out indices 0..count-1, each to one holder at a time, always the lowest free one.
    /// </summary>
    public class UniqueIndexProvider
    {
        protected bool[] _used;
        /// <summary>
        /// No index below this one is free.
        /// </summary>
        protected int _lowestFreeIndex;

        public UniqueIndexProvider(int count)
        {
            _used = new bool[count];
        }

        /// <summary>
        /// -1 when every index is taken.
        /// </summary>
        public int GetNextIndex()
        {
            for (int i = _lowestFreeIndex; i < _used.Length; i++)
            {
                if (!_used[i])
                {
                    _used[i] = true;
                    _lowestFreeIndex = i + 1;
                    return i;
                }
            }

            _lowestFreeIndex = _used.Length;
            return -1;
        }

        public void ReleaseIndex(int index)
        {
            if (index < 0 || index >= _used.Length)
            {
                return;
            }

            _used[index] = false;
            if (index < _lowestFreeIndex)
            {
                _lowestFreeIndex = index;
            }
        }
    }
}

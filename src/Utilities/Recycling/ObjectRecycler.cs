namespace Utilities.Recycling
{
    /// <summary>
    /// Recycler of plain objects, created with new T().
    /// </summary>
    public class ObjectRecycler<T> : Recycler<T> where T : RecycleableObject<T>, new()
    {
        public ObjectRecycler()
        {
        }

        /// <summary>
        /// Creates initialCount objects up front; at most maxObjectCount ever exist.
        /// </summary>
        public ObjectRecycler(int initialCount, int maxObjectCount = int.MaxValue)
            : base(maxObjectCount)
        {
            for (int i = 0; i < initialCount && i < maxObjectCount; i++)
            {
                AddObject();
            }
        }

        protected override T CreateObject()
        {
            return new T();
        }
    }
}

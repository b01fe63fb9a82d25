using System.Collections.Generic;

namespace Utilities.Recycling
{
    /// <summary>
    /// An object a Recycler pools. node is the object's one list node, moved between the
    /// recycler's lists and never reallocated; recycler is the pool it belongs to.
    /// </summary>
    public interface IRecycleable<T> where T : class, IRecycleable<T>
    {
        LinkedListNode<T> node { get; set; }
        Recycler<T> recycler { get; set; }

        /// <summary>
        /// Once, when the recycler creates the object.
        /// </summary>
        void OnAdd();
        void OnActivate();
        void OnDeactivate();
    }
}

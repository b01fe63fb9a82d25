using System.Collections.Generic;

namespace Utilities.Recycling
{
    /// <summary>
    /// Plain pooled object; subclasses reset their state in the overrides.
    /// </summary>
    public abstract class RecycleableObject<T> : IRecycleable<T> where T : RecycleableObject<T>
    {
        public LinkedListNode<T> node { get; set; }
        public Recycler<T> recycler { get; set; }

        public virtual void OnAdd() { }
        public virtual void OnActivate() { }
        public virtual void OnDeactivate() { }
    }
}

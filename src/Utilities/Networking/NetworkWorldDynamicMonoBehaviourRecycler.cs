/*
 * Pools instances of one network prefab and moves them through two timed stages. A requested
 * object waits in _objectsPendingActivation until its activateTime, then joins the active list and
 * receives OnActivate. An active object is deactivated once its non-negative deactivateTime has
 * passed.
 */
using UnityEngine;
using Utilities.Recycling;
using System.Collections.Generic;


namespace Utilities.Networking
{
    public class NetworkWorldDynamicMonoBehaviourRecycler : MonoBehaviourRecycler<NetworkWorldDynamicMonoBehaviour>
    {
        public bool hasObjectsToUpdate { get { return _activeObjects.Count > 0 || _objectsPendingActivation.Count > 0; } }

        protected LinkedList<NetworkWorldDynamicMonoBehaviour> _objectsPendingActivation;


        public NetworkWorldDynamicMonoBehaviourRecycler(NetworkWorldDynamicMonoBehaviour prefab)
            : base(prefab)
        {
            _objectsPendingActivation = new LinkedList<NetworkWorldDynamicMonoBehaviour>();
        }

        public NetworkWorldDynamicMonoBehaviour AddObjectPendingActivation()
        {
            var newNode = GetNextAvailableObjectNode();
            _objectsPendingActivation.AddLast(newNode);
            return newNode.Value;
        }

        public void UpdatePendingObjects()
        {
            // The next node is saved first, because Remove and AddLast relink the current one.
            var node = _objectsPendingActivation.First;
            while (node != null)
            {
                var nextNode = node.Next;

                if (node.Value.activateTime <= Time.time)
                {
                    _objectsPendingActivation.Remove(node);
                    _activeObjects.AddLast(node);
                    node.Value.OnActivate();
                }

                node = nextNode;
            }

            // Activation runs first, so an object whose activate and deactivate times have both
            // passed is activated and deactivated in the same call.
            node = _activeObjects.First;
            while (node != null)
            {
                var nextNode = node.Next;

                // A negative deactivateTime means the object has no scheduled deactivation.
                if (node.Value.deactivateTime >= 0f && node.Value.deactivateTime <= Time.time)
                {
                    DeactivateObject(node.Value);
                }

                node = nextNode;
            }
        }
    }
}

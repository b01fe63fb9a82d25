/*
 * Base node for tank-spawned items that create a networked prefab. SpawnPrefab builds the object
 * on the server, and only when the item has local authority. When prediction is on, which is the
 * default, Awake creates a recycler of created-object records. OnDeactivate walks that recycler,
 * deactivates each recorded object through its own recycler, and then releases the records.
 * Subclasses that turn prediction off get no recycler, so any code that touches it must check
 * _shouldPredictObject first.
 */
using Utilities;
using Utilities.Networking;
using UnityEngine;

using size_t = System.Int32;
using Utilities.Recycling;
using Utilities.Extensions;

namespace Game
{
    public abstract class SpawnNetworkObjectNode<T, U, V> : TankSpawnedItemNode<T, U>
        where T : TankSpawnedItem<T, U>
        where U : ITankSpawnedItemEventListener
        where V : NetworkWorldDynamicMonoBehaviour
    {
        // Public fields.

        public V prefab;


        // Protected properties.

        protected virtual bool _shouldPredictObject
        {
            get => true;
        }


        // Protected fields.

        protected ObjectRecycler<CreatedDynamicObjectRecord> _createdDynamicObjectRecords;


        // Protected and private methods.

        protected override void Awake()
        {
            base.Awake();

            // Allocated only when predicting; otherwise the field stays null and OnDeactivate
            // skips it under the same check.
            if (_shouldPredictObject)
            {
                _createdDynamicObjectRecords = new ObjectRecycler<CreatedDynamicObjectRecord>();
            }
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();

            if (_shouldPredictObject)
            {
                // Deactivate all created objects.
                for (var activeNode = _createdDynamicObjectRecords.firstActiveNode; activeNode != null; activeNode = activeNode.Next)
                {
                    activeNode.Value.item.recycler.DeactivateObject(activeNode.Value.item);
                }
                _createdDynamicObjectRecords.DeactivateAll();
            }
        }

        protected V SpawnPrefab(Vector3 position)
        {
            if (_tankSpawnedItem.localAuthority)
            {
                // The object belongs to the same owner as this item. The `as V` cast gives null if
                // the created object is not a V.
                return NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer(prefab, _tankSpawnedItem.id.owner, position) as V;
            }
            return null;
        }
    }
}

#region Using

using UnityEngine;
using System.Collections.Generic;
using Utilities;
using Utilities.Singletons;
using Utilities.Recycling;

#endregion

namespace Utilities.Networking
{
	/// <summary>
	/// Sets up a network world dynamic mono behaviour. This is the base class for dynamic objects in the network world.
	/// </summary>
	public abstract class NetworkWorldDynamicMonoBehaviour : NetworkWorldMonoBehaviour, IRecycleable<NetworkWorldDynamicMonoBehaviour>
	{
		//Factory
		private static NetworkWorldDynamicMonoBehaviourFactory _factory;
		/// <summary>
		/// Network world objects loader factory for network world dynamic mono behaviour.
		/// </summary>
		private class NetworkWorldDynamicMonoBehaviourFactory : NetworkWorldId.NetworkWorldObjectFactory
		{
			//Loader
			protected NetworkWorldDynamicMonoBehaviourLoader _loader;

			/// <summary>
			/// Constructs a new NetworkWorldDynamicMonoBehaviour Factory.
			/// </summary>
			public NetworkWorldDynamicMonoBehaviourFactory()
			{
				_loader = new NetworkWorldDynamicMonoBehaviourLoader("NetworkWorldObjects");
			}

			/// <summary>
			/// Network world objects callback for OnManagerClientUpdate.
			/// </summary>
			public override void OnManagerClientUpdate()
			{
				base.OnManagerClientUpdate();
				_loader.UpdatePendingObjects();
			}

			/// <summary>
			/// Network world objects callback for SerializeNetworkWorldMononobehaviour.
			/// </summary>
			/// <param name="writer">Writer.</param>
			/// <param name="monoBehaviour">Mono behaviour.</param>
			public override void SerializeNetworkWorldMonoBehaviour(BitWriter writer, NetworkWorldId monoBehaviour)
			{
				// The field order here must match DeserializeNetworkWorldMonoBehaviour: first the
				// index, then the recycler index.
				SerializeNetworkWorldMonoBehaviourIndex(writer, monoBehaviour);
				NetworkWorldDynamicMonoBehaviour dynamicObj = monoBehaviour.networkObject as NetworkWorldDynamicMonoBehaviour;
				_loader.WriteRecyclerIndex(writer, dynamicObj);
			}

			/// <summary>
			/// Network world objects callback for DeserializeNetworkWorldMonoBehaviour.
			/// </summary>
			/// <returns>The deserialize network world mono behaviour.</returns>
			/// <param name="reader">Reader.</param>
			/// <param name="owner">Connection that owns the Network World MonoBehaviour</param>
			/// <param name="messageDelay">Message delay.</param>
			public override NetworkWorldId DeserializeNetworkWorldMonoBehaviour(BitReader reader, NetworkTransportConnection owner, float messageDelay)
			{
				int index = DeserializeNetworkWorldMonoBehaviourIndex(reader);
				// A negative index is only logged. The recycler index is still read next, so the
				// stream stays aligned.
				if (index < 0)
					Debug.LogError("Object Added Index Less Than 1");
				int recyclerIndex = _loader.ReadRecyclerIndex(reader);

				// An id already registered under this index is reused rather than taken from the
				// loader. The checks below only log, and the owner is overwritten either way.
				NetworkWorldId networkId = GetIdWithIndex(index);
				if (networkId != null)
				{
					if (networkId.owner != owner)
						Debug.LogError("ATTEMPTING TO VALIDATE OBJECT WITH NO LOCAL OWNER: " + networkId.networkObject);
					if (_loader.GetRecyclerIndex(networkId.networkObject as NetworkWorldDynamicMonoBehaviour) 
						!= recyclerIndex)
						Debug.LogError("RECYCLER INDEX MISMATCH FOR OBJECT: " + networkId.networkObject + ": " 
							+ _loader.GetObjectPrefab(recyclerIndex) + ": " + index + ": " + networkId.index);
					if (networkId.index >= 0 && networkId.index != index)
						Debug.LogError("INDEX MISMATCH FOR OBJECT: " + networkId.index);
					SetIdOwner(networkId, owner);
					return networkId;
				}

				// There is no local id for this index, so an object pending activation is taken
				// for the recycler index. If none is available, null is returned and nothing is
				// registered.
				NetworkWorldDynamicMonoBehaviour dynamicObject = _loader.GetObjectPendingActivation(recyclerIndex);
				if (dynamicObject == null)
				{
					Debug.Log("Couldn't create dynamic object for recycler index: " + recyclerIndex);
					return null;
				}
				// The object is registered under the index chosen by the sender, so later messages
				// resolve it through GetIdWithIndex.
				SetIdOwner(dynamicObject.id, owner);
				dynamicObject.ScheduleActivation(messageDelay);
				AddId(dynamicObject.id, index);

				return dynamicObject.id;
			}

			/// <summary>
			/// Callback from the Network World where dynamic objects deactivation is scheduled.
			/// </summary>
			/// <param name="monoBehaviour">Mono behaviour.</param>
			/// <param name="messageDelay">Message delay.</param>
			public override void ScheduleMonoBehaviourRemoval(NetworkWorldId monoBehaviour, float messageDelay)
			{
				// On the server this does nothing. On a client the object leaves the sorted list
				// at once but stays active until its deactivation time.
				if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer)
					return;
				RemoveMonoBehaviourFromSortedList(monoBehaviour);

				NetworkWorldDynamicMonoBehaviour dynamicObject = monoBehaviour.networkObject as NetworkWorldDynamicMonoBehaviour;
				dynamicObject.ScheduleDeactivation(messageDelay);
			}

			/// <summary>
			/// Callback from the Network World where we remove a MonoBehaviour which will be recycled.
			/// </summary>
			/// <param name="monoBehaviour">Mono behaviour.</param>
			public override void RemoveMonoBehaviour(NetworkWorldId monoBehaviour)
			{
				NetworkWorldDynamicMonoBehaviour dynamicObject = monoBehaviour.networkObject as NetworkWorldDynamicMonoBehaviour;
				// The visibility entry is dropped before the object goes back to its recycler.
				_visibility.RemoveMonoBehaviour(dynamicObject);
				dynamicObject.recycler.DeactivateObject(dynamicObject);
			}

			/// <summary>
			/// Returns a network world dynamic object from the factory, to be created on the server.
			/// </summary>
			/// <returns>The network object server.</returns>
			/// <param name="prefab">Prefab.</param>
			/// <param name="connection">Connection that owns this network world object</param>
			/// <param name="position">Position.</param>
			/// <param name="rotation">Rotation.</param>
			public NetworkWorldDynamicMonoBehaviour CreateNetworkObjectServer(NetworkWorldDynamicMonoBehaviour prefab, NetworkTransportConnection connection, 
				Vector3 position, Quaternion rotation)
			{
				// Server only. It also returns null when the loader has no object for the prefab.
				if (!SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer)
					return null;
				
				NetworkWorldDynamicMonoBehaviour dynamicObject = _loader.GetObject(prefab);
				if (dynamicObject == null)
					return null;
				// The id must be added before the visibility entry, because AddMonoBehaviour
				// stores the item in _items at GetIdIndex of this id.
				AddId(dynamicObject.id, connection);
				_visibility.AddMonoBehaviour(dynamicObject);
				dynamicObject.transform.position = position;
				dynamicObject.transform.rotation = rotation;

				return dynamicObject;
			}

			/// <summary>
			/// Returns a network world dynamic object from the factory, to be created on the client.
			/// </summary>
			/// <returns>The network object client.</returns>
			/// <param name="prefab">Prefab.</param>
			/// <param name="position">Position.</param>
			/// <param name="rotation">Rotation.</param>
			public NetworkWorldDynamicMonoBehaviour CreateNetworkObjectClient(NetworkWorldDynamicMonoBehaviour prefab, Vector3 position, Quaternion rotation)
			{
				if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer)
					return null;
				
				NetworkWorldDynamicMonoBehaviour dynamicObject = _loader.GetObject(prefab);
				if (dynamicObject == null)
					return null;
				// No index is assigned here. ValidateDynamicMonoBehaviour later adds the index
				// from the server's validation data.
				SetIdOwner(dynamicObject.id, SingletonMonoBehaviour<NetworkTransportManager>.instance.clientConnection);
				dynamicObject.transform.position = position;
				dynamicObject.transform.rotation = rotation;

				return dynamicObject;
			}

			/// <summary>
			/// Destroys a NetworkWorldDynamicMonoBehaviour by scheduling it's removal from the network world.
			/// </summary>
			/// <param name="monoBehaviour">Mono behaviour.</param>
			public void DestroyNetworkObjectServer(NetworkWorldDynamicMonoBehaviour monoBehaviour)
			{
				// This only removes the id. The object is recycled when RemoveMonoBehaviour is
				// called for it.
				RemoveId(monoBehaviour.id);
			}

			/// <summary>
			/// Gets the validation data for a dynamic object.
			/// </summary>
			/// <returns>The validation data for monoBehaviour.</returns>
			/// <param name="monoBehaviour">Mono behaviour.</param>
			public NetworkWorldDynamicMonoBehaviourValidationData GetValidationDataForMonoBehaviour(
				NetworkWorldDynamicMonoBehaviour monoBehaviour)
			{
				// Carries the server's id index, which ValidateDynamicMonoBehaviour uses to
				// register the same index on the receiving side.
				return new NetworkWorldDynamicMonoBehaviourValidationData(GetIdIndex(monoBehaviour.id));
			}

			/// <summary>
			/// Validates a dynamic monoBehaviour that was added by the CreateNetworkObject methods, with the validation data
			/// </summary>
			/// <param name="monoBehaviour">Mono behaviour.</param>
			/// <param name="data">Data.</param>
			public void ValidateDynamicMonoBehaviour(NetworkWorldDynamicMonoBehaviour monoBehaviour, 
				NetworkWorldDynamicMonoBehaviourValidationData data)
			{
				AddId(monoBehaviour.id, data.index);
			}
		}

		/// <summary>
		/// Network world object visibility for the network world dynamic mono behaviour.
		/// Contains an implementation for handling visibility of objects in virtual grid-spaces.
		/// </summary>
		private class GridVisibility : NetworkWorldId.NetworkWorldObjectVisibility
		{
			//Bucket Object
			protected class Bucket : RecycleableObject<Bucket>
			{
				//Items
				protected LinkedList<Item> _items;
				//Grid space
				public ShortVector2 gridSpace { get; protected set; }

				//Returns the item node at the head of the bucket list
				public LinkedListNode<Item> firstItemNode { get { return _items.First; } }

				//Returns true if this bucket is empty
				public bool empty { get { return _items.Count == 0; } }

				/// <summary>
				/// Initializes a new instance of the <see cref="GridVisibility+Bucket"/> class.
				/// </summary>
				public Bucket()
				{
					_items = new LinkedList<Item>();
				}

				/// <summary>
				/// Initialize the specified gridSpace.
				/// </summary>
				/// <param name="gridSpace">Grid space.</param>
				public void Initialize(ShortVector2 gridSpace)
				{
					this.gridSpace = gridSpace;
				}

				/// <summary>
				/// Adds the item to this bucket.
				/// </summary>
				/// <param name="item">Item.</param>
				public void AddItem(Item item)
				{
					// Each item owns one node, created once in its constructor, so adding
					// allocates nothing. LinkedList.AddLast throws if the node is still in another
					// list, so an item must be removed from its old bucket first.
					_items.AddLast(item.bucketNode);
				}

				/// <summary>
				/// Removes the item from this bucket.
				/// </summary>
				/// <param name="item">Item.</param>
				public void RemoveItem(Item item)
				{
					// LinkedList.Remove throws if the node is not in this bucket's list.
					_items.Remove(item.bucketNode);
				}
			}

			//Item Object
			protected class Item : RecycleableObject<Item>
			{
				//Mono Behaviour
				public NetworkWorldDynamicMonoBehaviour monoBehaviour;
				//Bucket
				public Bucket bucket;
				//Bucket Node
				public LinkedListNode<Item> bucketNode { get; protected set; }

				/// <summary>
				/// Initializes a new instance of the <see cref="GridVisibility+Item"/> class.
				/// </summary>
				public Item()
				{
					bucketNode = new LinkedListNode<Item>(this);
				}
			}

			//Buckets
			protected ObjectRecycler<Bucket> _bucketRecycler;
			//Mono Behaviours
			protected ObjectRecycler<Item> _itemRecycler;
			//Grid Space To Bucket Conversion
			protected Dictionary<ShortVector2, Bucket> _buckets;
			//Id's To Items
			protected Item[] _items;
			//Grid Space Size
			protected float _gridSpaceSize;
			//Update Range
			protected int _updateRange;
			//Update Size
			protected int _updateSize;
			//Grid Space Size Conversion
			protected float _gridSpaceSizeConversion;

			/// <summary>
			/// Initializes a new instance of the <see cref="GridVisibility"/> class.
			/// </summary>
			/// <param name="settings">Settings.</param>
			public GridVisibility(GridVisibilitySettings settings)
			{
				_gridSpaceSize = settings.gridSpaceSize;
				_updateRange = settings.updateRange;

				_bucketRecycler = new ObjectRecycler<Bucket>();
				_itemRecycler = new ObjectRecycler<Item>();
				// Buckets exist only for occupied cells, so there are never more buckets than
				// tracked objects. This makes maxDynamicObjects a sufficient initial capacity.
				_buckets = new Dictionary<ShortVector2, Bucket>(SingletonMonoBehaviourScene<NetworkWorld>.instance.maxDynamicObjects);
				// Indexed by id index, so every tracked id index must be below maxDynamicObjects.
				_items = new Item[SingletonMonoBehaviourScene<NetworkWorld>.instance.maxDynamicObjects];
				// Cells per side of the square scanned around a connection. For example, an
				// updateRange of 2 gives 5, so 25 cells. This matches the inclusive |diff| <=
				// _updateRange test in IsMonoBehaviourVisibleToConnection.
				_updateSize = settings.updateRange * 2 + 1;
				// Stored as a reciprocal so GetGridSpace multiplies instead of dividing. For
				// example, a gridSpaceSize of 4 gives 0.25.
				_gridSpaceSizeConversion = 1f / _gridSpaceSize;
			}

			/// <summary>
			/// Called from the network world objects to see if there has been changes that need to be cleaned up
			/// </summary>
			public override void Refresh()
			{
				//Loop through all of the buckets
				LinkedListNode<Bucket> bucketNode = _bucketRecycler.firstActiveNode;

				while (bucketNode != null)
				{
					//Get the bucket
					Bucket bucket = bucketNode.Value;
					// Take Next before touching this bucket. Moving its last item out makes
					// RemoveItemFromBucket return the bucket to the recycler, which unlinks this
					// node.
					bucketNode = bucketNode.Next;

					//Loop through the items in this bucket
					LinkedListNode<Item> itemNode = bucket.firstItemNode;
					while (itemNode != null)
					{
						//Get the item
						Item item = itemNode.Value;
						// Take Next first, because RemoveItemFromBucket unlinks the current node
						// from this bucket's list.
						itemNode = itemNode.Next;

						//Get the grid space
						ShortVector2 gridSpace = GetGridSpace(item.monoBehaviour.transform.position);
						//If it's not the same as the items bucket
						if (gridSpace != bucket.gridSpace)
						{
							//Remove and reinsert the item into the bucket at the correct grid space
							RemoveItemFromBucket(item);
							// If the new bucket is visited again later in this pass, the item's
							// grid space now matches that bucket, so the item is left where it is.
							AddItemToBucket(item, gridSpace);
						}
					}
				}
			}

			/// <summary>
			/// Called by the network world to have the visibility system to update connection information.
			/// </summary>
			/// <param name="connectionInfo">Connection info.</param>
			/// <param name="addedIds">Added identifiers.</param>
			/// <param name="visibleIds">Visible identifiers.</param>
			public override void UpdateConnectionInfo(NetworkWorldConnectionInfo connectionInfo, FiniteList<NetworkWorldId> addedIds, 
				HashSet<NetworkWorldId> visibleIds)
			{
				//Grab the connection space
				ShortVector2 connectionSpace = GetGridSpace(GetPositionForConnection(connectionInfo.connection));
				//Get the corner grid space
				ShortVector2 cornerGridSpace = new ShortVector2(connectionSpace.x - _updateRange, 
					connectionSpace.y - _updateRange);
				
				//Loop through the rows
				for (int i = 0; i < _updateSize; i++)
				{
					//Loop through the columns
					for (int k = 0; k < _updateSize; k++)
					{
						// i and k run from 0 to 2 * _updateRange, so the cells span
						// connectionSpace plus or minus _updateRange on both axes.
						ShortVector2 gridSpace = new ShortVector2(cornerGridSpace.x + i, cornerGridSpace.y + k);
						//Loop through and add the mono behaviours at this grid space
						AddObjectsAtSpace(connectionInfo, gridSpace, addedIds, visibleIds);
					}
				}
			}

			/// <summary>
			/// Adds the monoBehaviour to be tracked by the GridVisibility system
			/// </summary>
			/// <param name="monoBehaviour">Mono behaviour.</param>
			public void AddMonoBehaviour(NetworkWorldDynamicMonoBehaviour monoBehaviour)
			{
				//Create an object
				Item item = _itemRecycler.ActivateObject();
				item.monoBehaviour = monoBehaviour;
				//Map it to it's id
				_items[GetIdIndex(monoBehaviour.id)] = item;
				//Add it to it's bucket
				AddItemToBucket(item, GetGridSpace(monoBehaviour.transform.position));
			}

			/// <summary>
			/// Removes the mono behaviour.
			/// </summary>
			/// <param name="monoBehaviour">Mono behaviour.</param>
			public void RemoveMonoBehaviour(NetworkWorldDynamicMonoBehaviour monoBehaviour)
			{
				//Get the item
				int id = GetIdIndex(monoBehaviour.id);
				Item item = _items[id];

				// Null means this id was never added through AddMonoBehaviour or has already been
				// removed. In that case nothing is released.
				if (item == null)
				{
					Debug.LogError("******************** Object Not Found For Removal ********************\n"
					+ "Name: " + monoBehaviour.name + "\nId: " + id);
					return;
				}
				//Remove it from the map
				_items[id] = null;
				//Release it
				_itemRecycler.DeactivateObject(item);
				//Remove it from it's bucket
				RemoveItemFromBucket(item);
			}

			/// <summary>
			/// Determines if is MonoBehaviour visible to connection the specified monoBehaviour and connection.
			/// </summary>
			/// <returns><c>true</c> if is MonoBehaviour visible to connection the specified monoBehaviour and connection; otherwise, <c>false</c>.</returns>
			/// <param name="monoBehaviour">Mono behaviour.</param>
			/// <param name="connection">Connection.</param>
			public bool IsMonoBehaviourVisibleToConnection(NetworkWorldDynamicMonoBehaviour monoBehaviour, NetworkTransportConnection connection)
			{
				//Dynamic objects that have been removed are never visible
				if (monoBehaviour.id.removed)
					return false;
				
				//Grab the object grid space
				ShortVector2 objectSpace = GetGridSpace(monoBehaviour.transform.position);
				//Grab the connection space
				ShortVector2 connectionSpace = GetGridSpace(GetPositionForConnection(connection));
				//Get the difference between the two
				ShortVector2 gridSpaceDiff = objectSpace - connectionSpace;
				
				//Check if the difference is inside the bounds
				return Mathf.Abs(gridSpaceDiff.x) <= _updateRange && Mathf.Abs(gridSpaceDiff.y) <= _updateRange;
			}

			//Adds the mono behaviours at the grid space
			protected void AddObjectsAtSpace(NetworkWorldConnectionInfo connectionInfo, ShortVector2 space, FiniteList<NetworkWorldId> addedIds, 
				HashSet<NetworkWorldId> visibleIds)
			{
				//Try and get the bucket
				Bucket bucket;

				// No bucket here means no tracked objects in this cell.
				if (!_buckets.TryGetValue(space, out bucket))
					return;
				
				//Loop through the mono behaviours in this bucket
				LinkedListNode<Item> itemNode = bucket.firstItemNode;
				// Removed ids are skipped. An id goes to addedIds only the first time it enters
				// this connection's visibility. Every id found in range goes into visibleIds,
				// where duplicates collapse.
				while (itemNode != null)
				{
					//Get the network world id
					NetworkWorldId networkId = itemNode.Value.monoBehaviour.id;
					itemNode = itemNode.Next;
					
					//Ignore removed objects
					if (networkId.removed)
						continue;
					
					//Check if it's a new object
					if (!connectionInfo.visibility.Contains(networkId))
					{
						//Add it to the added list
						addedIds.Add(networkId);
						//And add it to the current visibility
						connectionInfo.visibility.Add(networkId);
					}
					//Add it to the total visibility list
					visibleIds.Add(networkId);
				}
			}

			//Adds an item to the bucket at a grid space
			protected void AddItemToBucket(Item item, ShortVector2 gridSpace)
			{
				//Find the bucket
				Bucket bucket = GetBucketAtGridSpace(gridSpace);
				//Add the item to the bucket
				bucket.AddItem(item);
				//Set the item's bucket
				item.bucket = bucket;
			}

			//Removes an item to the bucket at a grid space
			protected void RemoveItemFromBucket(Item item)
			{
				//Get the bucket
				Bucket bucket = item.bucket;
				// The item has not been placed in any bucket yet.
				if (bucket == null)
				{
					Debug.Log("Network Object Not In Bucket");
					return;
				}
				//Remove the item from the bucket
				bucket.RemoveItem(item);

				//If the bucket is empty
				if (bucket.empty)
				{
					//Remove it from out grid conversion table
					_buckets.Remove(bucket.gridSpace);
					//Release it to the bucket recycler
					_bucketRecycler.DeactivateObject(bucket);
				}
			}
			
			//Get the bucket from the grid space, if it doesn't exist create it.
			protected Bucket GetBucketAtGridSpace(ShortVector2 gridSpace)
			{
				Bucket bucket;
				if (!_buckets.TryGetValue(gridSpace, out bucket))
				{
					//Create the bucket
					bucket = _bucketRecycler.ActivateObject();
					bucket.Initialize(gridSpace);
					// Keyed by the grid space that was just set on the bucket, so the key and
					// bucket.gridSpace always agree.
					_buckets[bucket.gridSpace] = bucket;
				}
				return bucket;
			}

			//Gets the grid space given a position
			protected ShortVector2 GetGridSpace(Vector2 position)
			{
				// FloorToInt rounds negative coordinates down. With a grid size of 4, x = -0.5
				// maps to cell -1, not 0, so cell 0 covers exactly [0, 4).
				return new ShortVector2(Mathf.FloorToInt(position.x * _gridSpaceSizeConversion), 
					Mathf.FloorToInt(position.y * _gridSpaceSizeConversion));
			}

			//Gets the position of the center of the grid space
			protected Vector2 GetGridSpaceCenter(ShortVector2 gridSpace)
			{
				// For example, cell (2, -1) with a grid size of 4 has its centre at (10, -2).
				return new Vector2((gridSpace.x + 0.5f) * _gridSpaceSize, (gridSpace.y + 0.5f) * _gridSpaceSize);
			}
		}
		
		//Static Factory & Visibility
		private static GridVisibility _visibility;

		//Creates the NetworkWorldDynamicMonoBehaviour Factory when the network world is created
		public static void OnNetworkWorldCreated()
		{
			_factory = new NetworkWorldDynamicMonoBehaviourFactory();
			// Must run once the NetworkWorld instance exists, because the constructor reads
			// maxDynamicObjects from it. If the settings asset is missing, Resources.Load returns
			// null and the constructor throws on settings.gridSpaceSize.
			_visibility = new GridVisibility(Resources.Load<GridVisibilitySettings>("GridVisibilitySettings"));
		}

		//Removes the factory when the network world is destroyed
		public static void OnNetworkWorldDestroyed()
		{
			// Only the factory is cleared. _visibility stays until the next OnNetworkWorldCreated
			// replaces it.
			_factory = null;
		}

		/// <summary>
		/// Creates a NetworkWorldDynamicMonoBehaviour at zero, with rotation at identity
		/// </summary>
		/// <returns>The network object server.</returns>
		/// <param name="prefab">Prefab.</param>
		/// <param name="connection">Connection that owns this network world object</param>
		public static NetworkWorldDynamicMonoBehaviour CreateNetworkObjectServer(NetworkWorldDynamicMonoBehaviour prefab, 
			NetworkTransportConnection connection)
		{
			return CreateNetworkObjectServer(prefab, connection, Vector3.zero);
		}

		/// <summary>
		/// Creates a NetworkWorldDynamicMonoBehaviour with rotation at identity
		/// </summary>
		/// <returns>The network object server.</returns>
		/// <param name="prefab">Prefab.</param>
		/// <param name="connection">Connection that owns this network world object</param>
		/// <param name="position">Position.</param>
		public static NetworkWorldDynamicMonoBehaviour CreateNetworkObjectServer(NetworkWorldDynamicMonoBehaviour prefab, 
			NetworkTransportConnection connection, Vector3 position)
		{
			return CreateNetworkObjectServer(prefab, connection, position, Quaternion.identity);
		}

		/// <summary>
		/// Creates a NetworkWorldDynamicMonoBehaviour on the server
		/// </summary>
		/// <returns>The network object server.</returns>
		/// <param name="prefab">Prefab.</param>
		/// <param name="connection">Connection that owns this network world object</param>
		/// <param name="position">Position.</param>
		/// <param name="rotation">Rotation.</param>
		public static NetworkWorldDynamicMonoBehaviour CreateNetworkObjectServer(NetworkWorldDynamicMonoBehaviour prefab, 
			NetworkTransportConnection connection, Vector3 position, Quaternion rotation)
		{
			// Throws NullReferenceException before OnNetworkWorldCreated or after
			// OnNetworkWorldDestroyed, because _factory is null then.
			return _factory.CreateNetworkObjectServer(prefab, connection, position, rotation);
		}

		/// <summary>
		/// Destroys the NetworkWorldDynamicMonoBehaviour
		/// </summary>
		/// <param name="dynamicObject">Dynamic object.</param>
		public static void DestroyNetworkObjectServer(NetworkWorldDynamicMonoBehaviour dynamicObject)
		{
			_factory.DestroyNetworkObjectServer(dynamicObject);
		}

		//All
		public new Transform transform { get; protected set; }
		
		//Recyclable
		public LinkedListNode<NetworkWorldDynamicMonoBehaviour> node { get; set; }
		public Recycler<NetworkWorldDynamicMonoBehaviour> recycler { get; set; }
		
		//Listeners
		protected List<INetworkWorldDynamicObjectListener> _listeners;
		//Activation/Deactivation
		private float _activateTime;
		private float _deactivateTime;

		/// <summary>
		/// Handles initialization for the Network world dynamic object.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			// The Transform is cached once. This property hides Component.transform for all
			// callers that use this type.
			this.transform = base.GetComponent<Transform>();
			_listeners = new List<INetworkWorldDynamicObjectListener>(10);
			_activateTime = -1.0f;
			_deactivateTime = -1.0f;
		}

		/// <summary>
		/// Gets the static factory.
		/// </summary>
		/// <returns>The static factory.</returns>
		protected override NetworkWorldId.NetworkWorldObjectFactory GetStaticFactory()
		{
			return _factory;
		}

		/// <summary>
		/// Gets the static visibility.
		/// </summary>
		/// <returns>The static visibility.</returns>
		protected override NetworkWorldId.NetworkWorldObjectVisibility GetStaticVisibility()
		{
			return _visibility;
		}

		/// <summary>
		/// Implementation of IsVisibleToConnection defined in NetworkWorldMonoBehaviour.
		/// </summary>
		/// <param name="connection">Connection.</param>
		public override bool IsVisibleToConnection(NetworkTransportConnection connection)
		{
			return _visibility.IsMonoBehaviourVisibleToConnection(this, connection);
		}

		/// <summary>
		/// Gets the activate time of this Mono Behaviour.
		/// </summary>
		/// <value>The activate time.</value>
		public float activateTime
		{
			get
			{
				return _activateTime;
			}
		}

		/// <summary>
		/// Gets the deactivate time of this Mono Behaviour.
		/// </summary>
		/// <value>The deactivate time.</value>
		public float deactivateTime
		{
			get
			{
				return _deactivateTime;
			}
		}

		/// <summary>
		/// Callback for when this mono behaviour is added to the network world monobehaviours.
		/// This will force the gameObject to be inactive.
		/// </summary>
		public virtual void OnAdd()
		{
			// Added objects start inactive and become visible only through OnActivate.
			gameObject.SetActive(false);
		}

		/// <summary>
		/// Callback for when this mono behaviour is to be activated.
		/// This will activate the gameObject and reset activation time.
		/// </summary>
		public virtual void OnActivate()
		{
			gameObject.SetActive(true);
			// Reset so the same scheduled activation is not applied again.
			_activateTime = -1.0f;
			ActivateId();
		}

		/// <summary>
		/// Callback once this mono behaviour has been deactivated.
		/// This will deactivate the gameObject and reset deactivation time.
		/// </summary>
		public virtual void OnDeactivate()
		{
			gameObject.SetActive(false);
			// Reset so the same scheduled deactivation is not applied again.
			_deactivateTime = -1.0f;
			DeactivateId();
		}

		/// <summary>
		/// Adds a listener to the network world dynamic object.
		/// </summary>
		/// <param name="listener">Listener.</param>
		public void AddListener(INetworkWorldDynamicObjectListener listener)
		{
			_listeners.Add(listener);
		}

		/// <summary>
		/// Signals this mono behaviour to be activated after a certain amount of time
		/// </summary>
		/// <param name="messageDelay">Message delay.</param>
		public void ScheduleActivation(float messageDelay)
		{
			// Backdates the activation to when the message was sent, then adds the playback delay.
			// For example, with Time.time 10.0, a messageDelay of 0.08 and a playback delay of
			// 0.1, activation is due at 10.02. A locally owned object gets a zero delay, so its
			// time (9.92) is already in the past. A value of -1 means no activation is scheduled.
			_activateTime = Time.time - messageDelay + GetActivateDelay();
		}

		/// <summary>
		/// Signals this mono behaviour to be deactivated after a certain amount of time
		/// </summary>
		/// <param name="messageDelay">Message delay.</param>
		public void ScheduleDeactivation(float messageDelay)
		{
			// Same timing rule as ScheduleActivation. With Time.time 20.0, a messageDelay of 0.05
			// and a playback delay of 0.1, deactivation is due at 20.05. A value of -1 means no
			// deactivation is scheduled.
			_deactivateTime = Time.time - messageDelay + GetDeactivateDelay();
		}
		
		/// <summary>
		/// Gets the validation data for this mono behaviour to be sent over the network.
		/// </summary>
		/// <returns>The validation data.</returns>
		public NetworkWorldDynamicMonoBehaviourValidationData GetValidationData()
		{
			return _factory.GetValidationDataForMonoBehaviour(this);
		}

		/// <summary>
		/// Validates a dynamic monobehaviour from validation data sent over the network.
		/// </summary>
		/// <param name="data">Data.</param>
		public void Validate(NetworkWorldDynamicMonoBehaviourValidationData data)
		{
			_factory.ValidateDynamicMonoBehaviour(this, data);
		}
		
		/// <summary>
		/// Gets the delay for when this mono behaviour gets activated
		/// </summary>
		/// <returns>The activate delay.</returns>
		protected virtual float GetActivateDelay()
		{
			// A local authority or local owner skips the playback delay, so only the message delay
			// is taken off.
			if (localAuthority)
				return 0.0f;
			if (localOwner)
				return 0.0f;	
			return SingletonMonoBehaviourScene<NetworkWorld>.instance.clientPlaybackDelay;
		}

		/// <summary>
		/// Gets the delay for when this mono behaviour gets deactivated
		/// </summary>
		/// <returns>The deactivate delay.</returns>
		protected virtual float GetDeactivateDelay()
		{
			// Same rule as GetActivateDelay, so removal of locally owned objects is not held back.
			if (localAuthority)
				return 0.0f;
			if (localOwner)
				return 0.0f;	
			return SingletonMonoBehaviourScene<NetworkWorld>.instance.clientPlaybackDelay;
		}

		/// <summary>
		/// Writes a position that is encoded to a certain number of bits that cover the scene to write with 
		/// the requested accuracy.
		/// </summary>
		/// <param name="writer">Writer.</param>
		/// <param name="connection">Network connection that the position will be encoded for.</param>
		/// <param name="position">Position.</param>
		protected void WritePosition(BitWriter writer, NetworkTransportConnection connection, Vector2 position)
		{
			NetworkWorldId.WritePosition(writer, connection, position);
		}
		
		/// <summary>
		/// Reads a position encoded by WritePosition.
		/// </summary>
		/// <returns>The position.</returns>
		/// <param name="reader">Reader.</param>
		protected Vector2 ReadPosition(BitReader reader)
		{
			return NetworkWorldId.ReadPosition(reader);
		}
	}
}

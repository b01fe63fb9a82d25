/*
 * Spawns a set of pickups around one point and keeps every machine's copy in step. The authority
 * creates up to 255 items, draws a one-byte seed and lays them out. The network state carries
 * position, slot count, seed, which slots still hold an item and whether the drop is animating, so
 * a remote rebuilds matching hidden items and, on activation, lays them out with the same seed.
 * Collected items leave a null slot rather than being removed, which keeps slot indices equal
 * everywhere. The authority sends a message naming the slot, and receivers collect the item in
 * that slot. After duration seconds the authority destroys the drop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utilities.Networking;
using Game.TankComponents;

namespace Game
{	
	public abstract class ItemDrop<T> : NetworkWorldDynamicMonoBehaviour where T : ItemDropItem<T>
	{
		[Header("Prefab Settings")]
		public T dropPrefab;

		[Space]
		[Header("Drop Animation Settings")]
		public FloatRange radiusRange;
		public FloatRange animationTimeRange;
		public float gravity;
		public float bouncePercentage;
		public int maxBounces;

		[Space]
		[Header("Duration Settings")]
		public float duration;

		[Header("Audio Settings")]
		public AudioSource dropAudioSource;

		/// <summary>
		/// Routes ItemDropItemCollectedMessage for this object's network id to
		/// OnItemCollectedMessageReceived.
		/// </summary>
		protected NetworkWorldIdMessageHandlerDelayed<ItemDropItemCollectedMessage> _itemCollectedMessageHandler;

		/// <summary>
		/// One slot per dropped item, capped at 255 so both the count and a slot index fit in a
		/// byte; a null slot means the item was collected.
		/// </summary>
		protected FiniteList<T> _droppedItems;
		protected int _dropPrefabId;

		/// <summary>
		/// Seed for the layout's random numbers, sent over the network so every machine places the
		/// items the same way.
		/// </summary>
		protected byte _droppedItemSeed;

		/// <summary>
		/// True while AnimateDroppedItems runs; it is sent so a receiver either replays the fall or
		/// snaps the items into place.
		/// </summary>
		protected bool _animating;
		public bool animating
		{
			get { return _animating; }
		}

		protected override void Awake()
		{
			base.Awake();

			_itemCollectedMessageHandler = new NetworkWorldIdMessageHandlerDelayed<ItemDropItemCollectedMessage>(id, OnItemCollectedMessageReceived);

			_droppedItems = new FiniteList<T>(255);
			_dropPrefabId = EffectsManager.instance.GetEffectId(dropPrefab);
		}

		public override void OnActivate()
		{
			base.OnActivate();
						
			// Only remote copies lay out here; the authority has already done so in
			// DropItemsOnSpawn.
			if (localAuthority == false)
			{
				for (int i = 0; i < _droppedItems.Count; i++)
				{
					// Due to predicted clients, an item might have been picked up before the local gets the message initializing it
					if(_droppedItems[i] != null)
					{
						_droppedItems[i].gameObject.SetActive(true);
					}
				}

				// Replays the fall if the authority was still animating when the state was
				// written; otherwise snaps items to their end positions.
				DropItems(_animating);
			}
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();

			// Returns each remaining item to its pool and empties the list, so a reused drop
			// starts with no slots.
			for (int i = 0; i < _droppedItems.Count; i++)
			{
				if(_droppedItems[i] != null)
				{
					_droppedItems[i].recycler.DeactivateObject(_droppedItems[i]);
					_droppedItems[i] = null;
				}
			}

			_droppedItems.Clear();

			StopAllCoroutines();

			_animating = false;
		}

		/// <summary>
		/// Only the authority acts. An IndexOf below 0 means the item no longer sits in a slot, for
		/// instance because it was already collected, so a second trigger for the same item is
		/// ignored.
		/// </summary>
		public void CollectItem(T item, PlayerTank.PlayerTankReference tank)
		{
			if (localAuthority)
			{
				int index = _droppedItems.IndexOf(item);

				if (index < 0)
				{
					return;
				}
				
				_droppedItems[index] = null;

				item.Collect(tank, 0.0f);

				ItemDropItemCollectedMessage message = _itemCollectedMessageHandler.QueueMessage();
				message.tank = tank;
				message.index = (byte)index;
			}
		}

		protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
		{
			WritePosition(writer, connection, transform.position);

			// Field order here must match DeserializeNetworkState exactly; the loop below writes
			// one bool per slot marking whether it still holds an item.
			writer.Write((byte)_droppedItems.Count);
			writer.Write(_droppedItemSeed);
						
			for(int i = 0; i < _droppedItems.Count; i++)
			{
				writer.Write(_droppedItems[i] != null);
			}

			writer.Write(_animating);
		}

		protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
		{
			transform.position = ReadPosition(reader);

			int count = reader.ReadByte();
			_droppedItemSeed = reader.ReadByte();			

			for(int i = 0; i < count; i++)
			{
				bool valid = reader.ReadBool();

				if(valid)
				{
					// Items are created hidden and shown in OnActivate; collected slots stay null
					// so later indices line up with the authority's.
					T item = EffectsManager.instance.CreateEffect(_dropPrefabId, transform.position) as T;
					item.gameObject.SetActive(false);

					_droppedItems.Add(item);
				}
				else
				{
					_droppedItems.Add(null);
				}
			}
						
			_animating = reader.ReadBool();
		}

		protected void DropItemsOnSpawn(int count)
		{
			if(localAuthority == true)
			{
				// Caps the count at the list capacity of 255.
				count = Mathf.Min(count, 255);
				_droppedItemSeed = (byte)Random.Range(0, 255);

				for (int i = 0; i < count; i++)
				{
					_droppedItems.Add(EffectsManager.instance.CreateEffect(_dropPrefabId, transform.position) as T);
				}

				DropItems(true);
			}
		}

		/// <summary>
		/// Places items using the seeded random sequence. Random values are drawn for every slot,
		/// including empty ones, so each remaining item gets the same direction, distance and time
		/// as on the authority no matter which slots are null. The global Random state is saved and
		/// restored so other users of UnityEngine.Random keep their own sequence.
		/// </summary>
		protected void DropItems(bool animate)
		{
			if (animate)
			{
				if (dropAudioSource != null)
				{
					dropAudioSource.Stop();
					dropAudioSource.Play();
				}
			}

			// Set this random state so that it will build the same items on other machines.
			Random.State previousState = Random.state;
			Random.InitState(_droppedItemSeed);

			for (int i = 0; i < _droppedItems.Count; i++)
			{															
				Vector2 direction = Quaternion.AngleAxis(Random.Range(0.0f, 360.0f), Vector3.forward) * Vector3.up;
				float distance = radiusRange.Lerp(Random.value);

				// A zero-width time range skips the Random.value draw; since every machine shares
				// the same settings, the sequence still matches.
				float animationPercentage = animationTimeRange.zeroRange ? 1.0f : Random.value;
				float time = animationTimeRange.Lerp(animationPercentage);

				int bounceCount = maxBounces;

				if (_droppedItems[i] != null)
				{
					_droppedItems[i].Drop(this, direction, distance, time, bounceCount, gravity, bouncePercentage);
					ConfigureDroppedItem(_droppedItems[i]);
				}
			}

			Random.state = previousState;

			if (animate)
			{
				StartCoroutine(AnimateDroppedItems());
			}
			else
			{
				for(int i = 0; i < _droppedItems.Count; i ++)
				{
					if(_droppedItems[i] != null)
					{
						_droppedItems[i].SnapToEndPosition();
					}
				}
			}

			// Starts the lifetime timer in both the animated and the snapped case.
			StartCoroutine(DelayedDeactivate());
		}

		protected abstract void ConfigureDroppedItem(T droppedItem);

		/// <summary>
		/// Applies a collection sent by the authority; the time since receipt shortens the item's
		/// flight to the tank. An index past the slot count is logged and dropped, and an already
		/// empty slot is left as is.
		/// </summary>
		protected void OnItemCollectedMessageReceived(ItemDropItemCollectedMessage message, float timeSinceMessageReceived)
		{
			if(message.index >= _droppedItems.Count)
			{
				Debug.Log("Index Out Of Range: " + message.index + ": " + _droppedItems.Count);
				return;
			}

			if(_droppedItems[message.index] != null)
			{
				_droppedItems[message.index].Collect(message.tank, timeSinceMessageReceived);
				_droppedItems[message.index] = null;
			}
		}

		protected IEnumerator AnimateDroppedItems()
		{
			_animating = true;
			
			// Advances every item each frame by the elapsed time, up to the longest animation
			// time; the final call with max + 1 puts every item past its end.
			for (float time = 0; time < animationTimeRange.max; time += Time.deltaTime)
			{
				for (int i = 0; i < _droppedItems.Count; i ++)
				{
					if (_droppedItems[i] != null)
					{
						_droppedItems[i].UpdateDropAnimation(time);
					}
				}

				yield return null;
			}

			for(int i = 0; i < _droppedItems.Count; i ++)
			{
				if(_droppedItems[i] != null)
				{
					_droppedItems[i].UpdateDropAnimation(animationTimeRange.max + 1.0f);
				}
			}

			_animating = false;
		}

		/// <summary>
		/// Ticks each remaining item's idle animation with the time since the layout until duration
		/// has passed.
		/// </summary>
		protected IEnumerator DelayedDeactivate()
		{
			for (float time = 0.0f; time < duration; time += Time.deltaTime)
			{
				for(int i = 0; i < _droppedItems.Count; i ++)
				{
					if (_droppedItems[i] != null)
					{
						_droppedItems[i].UpdateActive(time);
					}
				}

				yield return null;
			}

			if (localAuthority)
			{
				DestroyNetworkObjectServer(this);
			}
		}
	}
}

/*
 * A single pickup thrown out by an ItemDrop. Its trigger collider is off while it falls; on the
 * authority it turns on once the drop animation passes pickupDelay, or when the item is snapped
 * into place. A tank entering the trigger makes the owning drop run CollectItem. Collect then
 * flies the item to the tank over what is left of pickupDuration and calls OnCollected, which
 * plays the pickup sound, returns the item to its pool, and is extended by subclasses to hand over
 * their contents.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Game.TankComponents;

namespace Game
{
	[RequireComponent(typeof(CircleCollider2D))]
	public class ItemDropItem<T> : BouncingDropEffect where T : ItemDropItem<T>
	{
		[Header("Pickup Settings")]
		public float pickupDelay;		
		public float pickupDuration;

		[Header("Audio Settings")]
		public AudioSource bounceAudioSource;
		public AudioEffect pickupAudioEffect;

		protected ItemDrop<T> _itemDrop;
		protected CircleCollider2D _collider;

		/// <summary>
		/// Effect id of pickupAudioEffect, or -1 when none is set, in which case OnCollected skips
		/// it.
		/// </summary>
		protected int _pickupAudioEffectId;

		protected override void Awake()
		{
			base.Awake();

			_collider = GetComponent<CircleCollider2D>();

			if(pickupAudioEffect != null)
			{
				_pickupAudioEffectId = EffectsManager.instance.GetEffectId(pickupAudioEffect);
			}
			else
			{
				_pickupAudioEffectId = -1;
			}
		}

		/// <summary>
		/// Reacts only on the authority, only while the item still belongs to a drop, and only to
		/// colliders carrying a TankDamageReceiverCollision with a damage receiver.
		/// </summary>
		protected void OnTriggerEnter2D(Collider2D collider)
		{
			if (_itemDrop == null)
			{
				return;
			}

			if (_collider == null)
			{
				Debug.Log("No Collider");
				return;
			}

			if(_itemDrop.localAuthority == false)
			{
				return;
			}			

			TankDamageReceiverCollision tankCollision = collider.GetComponent<TankDamageReceiverCollision>();

			if(tankCollision == null)
			{
				return;
			}

			if((tankCollision.damageReceiver == null))
			{
				Debug.Log("No Damage Receiver On Collision: " + tankCollision.name);
				return;
			}

			_itemDrop.CollectItem(this as T, new PlayerTank.PlayerTankReference(tankCollision.damageReceiver));			
		}

		/// <summary>
		/// Remembers the owning drop and disables pickup until UpdateDropAnimation or
		/// SnapToEndPosition turns it back on.
		/// </summary>
		public virtual void Drop(ItemDrop<T> drop, Vector2 direction, float distance, float animationTime, int bounces, float gravity, float bouncePercentage)
		{
			_itemDrop = drop;
			_collider.enabled = false;

			Drop(direction, distance, animationTime, bounces, gravity, bouncePercentage);
		}

		/// <summary>
		/// Clearing _itemDrop and disabling the collider stops further triggers from collecting the
		/// same item. Without a tank transform the contents are handed over at once; otherwise the
		/// flight to the tank runs first.
		/// </summary>
		public virtual void Collect(PlayerTank.PlayerTankReference tank, float elapsedTime)
		{
			_itemDrop = null;
			_collider.enabled = false;

			Transform tankTransform = tank.transform;

			if(tankTransform == null)
			{
				OnCollected(tank);
			}
			else
			{
				StartCoroutine(Collect(tank, tankTransform, elapsedTime));
			}
		}

		public override void UpdateDropAnimation(float time)
		{
			// Remote copies keep the collider off, so pickups are detected only on the authority.
			if(_itemDrop.localAuthority && _collider.enabled == false)
			{
				if(time > pickupDelay)
				{
					_collider.enabled = true;
				}
			}

			base.UpdateDropAnimation(time);
		}

		public override void SnapToEndPosition()
		{
			base.SnapToEndPosition();

			if(_itemDrop.localAuthority && _collider.enabled == false)
			{
				_collider.enabled = true;
			}
		}

		public virtual void UpdateActive(float time)
		{
			
		}

		protected override void OnBounceOnFloor()
		{
			base.OnBounceOnFloor();

			if(bounceAudioSource != null)
			{
				bounceAudioSource.Stop();
				bounceAudioSource.Play();
			}
		}

		protected override void OnBounceOnWall()
		{
			base.OnBounceOnWall();

			if (bounceAudioSource != null)
			{
				bounceAudioSource.Stop();
				bounceAudioSource.Play();
			}
		}
		
		/// <summary>
		/// Moves toward the tank's current position with a squared ease-in over pickupDuration
		/// minus elapsedTime. With 0.5 and 0.2 the flight lasts 0.3 seconds and is 25% of the way
		/// there after 0.15. If elapsedTime reaches pickupDuration the loop is skipped, and if the
		/// tank disappears or is deactivated the flight stops early; OnCollected runs in every
		/// case.
		/// </summary>
		protected IEnumerator Collect(PlayerTank.PlayerTankReference tank, Transform tankTransform, float elapsedTime)
		{
			float duration = pickupDuration - elapsedTime;
			float endTime = Time.time + duration;

			Vector3 startingPosition = transform.position;

			while (Time.time < endTime)
			{
				if (tankTransform == null || tankTransform.gameObject.activeSelf == false)
				{
					break;
				}

				float percentage = 1.0f - (endTime - Time.time) / duration;
				percentage *= percentage;
				
				transform.position = Vector3.Lerp(startingPosition, tankTransform.position, percentage);

				yield return 0;
			}

			OnCollected(tank);
		}

		protected virtual void OnCollected(PlayerTank.PlayerTankReference tank)
		{
			if(_pickupAudioEffectId >= 0)
			{
				EffectsManager.instance.CreateEffect(_pickupAudioEffectId, transform.position);				
			}

			recycler.DeactivateObject(this);
		}
	}
}

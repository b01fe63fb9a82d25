/*
 * A tank-spawned item that sits at floor height, sends trigger hits and per-frame updates to the
 * listeners inherited from its base class, and removes itself when any listener reports a hit or
 * reports that it is finished. The _destroyed flag stops a second hit during one lifetime and is
 * cleared again on reactivation. On network copies, the collider is turned on only for the
 * authority or the owner, and the local clock is shifted to make up for delay.
 */
using System;
using UnityEngine;
using Utilities.Networking;

namespace Game
{
	public class Mine : TankSpawnedItem<Mine, IMineEventListener>
	{
		protected override void Awake ()
		{
			base.Awake ();
			_collider = GetComponent<Collider2D> ();
		}
		/// <summary>
		/// The hit is ignored unless the other collider has a DamageReceiverCollision, the receiver
		/// accepts damage from this player, and its flags overlap this mine's mask. Each listener
		/// that subscribes to hit messages is called; the results are OR'd without
		/// short-circuiting, so every listener still runs even after an earlier one returns true.
		/// </summary>
		protected void OnTriggerEnter2D (Collider2D collider)
		{
			if (_destroyed)
				return;

			var damageReceiver = collider.GetComponent<DamageReceiverCollision> ();
			if (damageReceiver == null)
			{
				Debug.Log ("No Damage Received Collision On Object: " + collider);
				return;
			}
			
			var collisionFlags = damageReceiver.GetCollisionFlags (player);
			// With the default mask (All except Owner), a receiver whose flags are only the Owner
			// bit gives an AND of 0, so the mine ignores it.
			if (!damageReceiver.CanBeDamagedByPlayer (player) || (this.damageReceiverCollisionFlags & collisionFlags) == 0)
				return;
			
			var hasHit = false;
			for (int i = 0; i < _tankSpawnedItemEventListeners.Count; i++)
				if (_tankSpawnedItemEventListeners [i].ReceivesMessageType (TankSpawnedItemEventListenerType.OnHitDamageReceiverCollision))
					hasHit |= _tankSpawnedItemEventListeners [i].OnHitDamageReceiverCollision (damageReceiver);
			if (hasHit)
			{
				_destroyed = true;
				Destroy ();
			}
		}
		/// <summary>
		/// Each listener gets the next time value and a ref to the z rotation, so later listeners
		/// see earlier listeners' changes. The final z rotation is written back with x and y forced
		/// to 0.
		/// </summary>
		protected void Update ()
		{
			var updatedTime = time + Time.deltaTime;
			var updatedZRotation = transform.eulerAngles.z;
			bool destroyed = false;
			for (int i = 0; i < _tankSpawnedItemEventListeners.Count; i++)
				destroyed |= _tankSpawnedItemEventListeners [i].OnUpdated (updatedTime, ref updatedZRotation);
			time = updatedTime;
			transform.eulerAngles = new Vector3 (0, 0, updatedZRotation);
			if (destroyed)
				Destroy ();
		}
		public override void OnActivate ()
		{
			base.OnActivate ();
			_destroyed = false;
		}
		/// <summary>
		/// Position is snapped to floor height before the created messages go out, so listeners see
		/// the final z.
		/// </summary>
		public override void SetInitialValues (TankPlayer.TankPlayerReference player, Vector2 direction, Vector2 initialVelocity, float holdTime, int shotNumber, float time, float damageMultiplier, int additionalDamage)
		{
			base.SetInitialValues (player, direction, initialVelocity, holdTime, shotNumber, time, damageMultiplier, additionalDamage);
			this.time = time;
			transform.position = new Vector3 (transform.position.x, transform.position.y, GetZHeight ());
			SendCreatedMessages ();
		}
		public override bool CanBeFiredAtLocation (Vector2 location)
		{
			return true;
		}
		public override bool CanBeCreatedAtLocation (Vector2 location)
		{
			// Creation is refused while any collider on layer 4 or layer 22 covers the point.
			return Physics2D.OverlapPoint (location, (1 << 4) | (1 << 22)) == null;
		}
		/// <summary>
		/// The z position is re-snapped after base deserialization. The owner's clock moves forward
		/// by ping × 0.0005, so a ping of 100 adds 0.05; all other peers add the world's playback
		/// delay instead.
		/// </summary>
		protected override void DeserializeNetworkState (BitReader reader, float messageDelay)
		{
			base.DeserializeNetworkState (reader, messageDelay);
			transform.position = new Vector3 (transform.position.x, transform.position.y, GetZHeight ());
			if (_collider != null)
				_collider.enabled = localAuthority || localOwner;
			if (localOwner)
				time += id.owner.ping * 0.0005f;
			else
				time += NetworkWorld.instance.clientPlaybackDelay;
		}
		protected override bool UseRotation ()
		{
			return inheritRotation;
		}
		protected override bool UseZPosition ()
		{
			return false;
		}
		/// <summary>
		/// Uses the collider on layer 11 under the current x,y and returns the z of its bounds'
		/// center, or 0 when there is none.
		/// </summary>
		protected float GetZHeight ()
		{
			var floor = Physics2D.OverlapPoint (transform.position, 1 << 11);
			if (floor == null)
				return 0;
			return floor.bounds.center.z;
		}

		[Header ("Collision")]
		[EnumMask]
		public DamageReceiverCollisionFlags damageReceiverCollisionFlags = DamageReceiverCollisionFlags.All & ~DamageReceiverCollisionFlags.Owner;
		[Space]
		[Header ("Advanced")]
		public bool inheritRotation = false;
		protected Collider2D _collider;
		protected bool _destroyed = false;
	}
}

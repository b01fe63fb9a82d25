/*
 * Applies an area effect in one call and then plays it out. Explode faces the effect along a fixed
 * rotation, flattens it onto z = 0 and scales it to the radius. It then builds one layer mask from
 * every damage and heal setting, gathers overlapping colliders, and applies each setting to each
 * hit with a linear falloff from centre to edge. On activation a coroutine plays the particles and
 * sound and, after duration seconds, destroys the network object on the authority or only hides it
 * elsewhere. The owning player, the radius and the position are what go over the network.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Utilities.Networking;
using Game.TankComponents;

namespace Game
{
	public class Explosion : NetworkWorldDynamicMonoBehaviour
	{
		/// <summary>
		/// Seconds between activation and removal, waited on by DelayedDeactivate.
		/// </summary>
		public float duration;

		protected const int zPositionBits = 8;
		protected const float zPositionMaxMagnitude = 10.0f;

		protected ParticleSystem _particleSystem;
		protected AudioSource _audioSource;

		protected TankPlayer.TankPlayerReference _player;
		protected float _radius;

		/// <summary>
		/// Small circle added in Awake; its edge is the point from which each hit collider's
		/// distance is measured for falloff.
		/// </summary>
		protected CircleCollider2D _distanceCollider;

		/// <summary>
		/// Hit buffer shared by every explosion. It holds at most 20 colliders, so further overlaps
		/// in one call are not reported, and its contents are only meaningful until the next
		/// Explode.
		/// </summary>
		protected static Collider2D[] _overlappingColliders = new Collider2D[20];

		protected override void Awake()
		{
			base.Awake();

			_particleSystem = GetComponent<ParticleSystem>();
			_audioSource = GetComponent<AudioSource>();
			_distanceCollider = gameObject.AddComponent<CircleCollider2D>();
			_distanceCollider.radius = 0.05f;

			// A kinematic body with simulation off keeps the added collider out of contacts; it
			// serves only as the shape for Distance queries in DamageCollider and HealCollider.
			var rigidboy = gameObject.AddComponent<Rigidbody2D>();
			rigidboy.isKinematic = true;
			rigidboy.simulated = false;
		}

		public override void OnActivate()
		{
			base.OnActivate();

			StartCoroutine(DelayedDeactivate());
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();

			// Stops the DelayedDeactivate timer so it cannot fire on this object after it has
			// already been deactivated.
			StopAllCoroutines();
		}

		/// <summary>
		/// Applies damage and healing once, centred on the current x and y. Each collider is tried
		/// against every setting, and each setting is filtered again by its own flags, so a
		/// collider found through one setting's layers is not hit by the others unless their flags
		/// match too. predicted reaches Damage only; healing always passes false.
		/// </summary>
		public void Explode(TankPlayer.TankPlayerReference player, float radius, ExplosionDamageSettings[] damageSettings, ExplosionHealSettings[] healSettings, bool predicted = true)
		{
			// Sets the same fixed rotation DelayedDeactivate uses and drops z to 0 before the
			// position becomes the overlap centre.
			transform.eulerAngles = new Vector3(-90.0f, 0.0f, 0.0f);
			transform.position = new Vector3(transform.position.x, transform.position.y, 0);

			_player = player;
						
			SetRadius(radius);

			// Union of the layer masks of all damage and heal settings, so one overlap query finds
			// candidates for every setting; heal flags are first converted to damage receiver
			// flags.
			int collisionMask = 0;

			for (int i = 0; i < damageSettings.Length; i++)
			{
				collisionMask |= DamageReceiverCollision.GetDamageReceiverCollisionMask(damageSettings[i].collisionFlags);
			}

			for (int i = 0; i < healSettings.Length; i++)
			{
				collisionMask |= DamageReceiverCollision.GetDamageReceiverCollisionMask(DamageReceiverCollision.GetDamageReceiverCollisionFlags(healSettings[i].collisionFlags));
			}

			// Only the first collisionCount entries of the shared buffer belong to this call.
			int collisionCount = Physics2D.OverlapCircleNonAlloc(transform.position, _radius, _overlappingColliders, collisionMask);
			
			for (int i = 0; i < collisionCount; i++)
			{
				for (int j = 0; j < damageSettings.Length; j++)
				{					
					DamageCollider(_overlappingColliders[i], damageSettings[j].collisionFlags, radius, damageSettings[j].centerDamage, damageSettings[j].edgeDamage, predicted);
				}

				for (int j = 0; j < healSettings.Length; j++)
				{
					HealCollider(_overlappingColliders[i], DamageReceiverCollision.GetDamageReceiverCollisionFlags(healSettings[j].collisionFlags), radius, healSettings[j].centerHealing, healSettings[j].edgeHealing);
				}
			}
		}	

		/// <summary>
		/// Write order player, radius, position must match the reads in DeserializeNetworkState.
		/// </summary>
		protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
		{
			TankPlayer.SerializeTankPlayerReference(writer, _player);

			writer.Write(_radius);

			WritePosition(writer, connection, transform.position);
		}

		protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
		{
			_player = TankPlayer.DeserializeTankPlayerReference(reader);

			// Goes through SetRadius so the received radius also resizes the object.
			SetRadius(reader.ReadFloat());
			
			transform.position = ReadPosition(reader);
		}

		/// <summary>
		/// Damages one collider only if it carries a DamageReceiverCollision, the owning player may
		/// damage it, and its flags for that player overlap damageFlags. With centerDamage 100,
		/// edgeDamage 20, radius 2 and distance 0.5, t = 0.25 and damage = RoundToInt(100 − 80 ×
		/// 0.25) = 80. Mathf.Lerp clamps t to 0..1, so anything at or beyond radius gets
		/// edgeDamage.
		/// </summary>
		protected void DamageCollider(Collider2D collider, DamageReceiverCollisionFlags damageFlags, float radius, int centerDamage, int edgeDamage, bool predicted)
		{
			DamageReceiverCollision damageReceiverCollision = collider.GetComponent<DamageReceiverCollision>();

			if (damageReceiverCollision == null)
			{
				return;
			}

			DamageReceiverCollisionFlags collisionFlags = damageReceiverCollision.GetCollisionFlags(_player);

			if (damageReceiverCollision.CanBeDamagedByPlayer(_player) == false || (damageFlags & collisionFlags) == 0)
			{
				return;
			}

			// The distance is negative when the shapes overlap, hence the clamp to zero below,
			// which gives full centre damage to anything touching the centre circle.
			ColliderDistance2D colliderDistance = _distanceCollider.Distance(collider);

			if (colliderDistance.isValid == false)
			{
				Debug.Log("Collider Distance Invalid");
				return;
			}

			float distance = Mathf.Max(colliderDistance.distance, 0.0f);
			int damage = Mathf.RoundToInt(Mathf.Lerp(centerDamage, edgeDamage, distance / radius));

			damageReceiverCollision.Damage(_player, damage, predicted);
		}

		/// <summary>
		/// Works like DamageCollider but for healing: only colliders with a
		/// TankDamageReceiverCollision qualify, the same CanBeDamagedByPlayer check gates it, and
		/// the amount goes through the receiver's GiveHealth.
		/// </summary>
		protected void HealCollider(Collider2D collider, DamageReceiverCollisionFlags healFlags, float radius, int centerHealing, int edgeHealing)
		{
			TankDamageReceiverCollision damageReceiverCollision = collider.GetComponent<TankDamageReceiverCollision>();

			if (damageReceiverCollision == null)
			{
				return;
			}

			DamageReceiverCollisionFlags collisionFlags = damageReceiverCollision.GetCollisionFlags(_player);

			if(damageReceiverCollision.CanBeDamagedByPlayer(_player) == false || (healFlags & collisionFlags) == 0)
			{
				return;
			}

			ColliderDistance2D colliderDistance = _distanceCollider.Distance(collider);

			if (colliderDistance.isValid == false)
			{
				Debug.Log("Collider Distance Invalid");
				return;
			}

			float distance = Mathf.Max(colliderDistance.distance, 0.0f);
			int healing = Mathf.RoundToInt(Mathf.Lerp(centerHealing, edgeHealing, distance / radius));
			
			damageReceiverCollision.damageReceiver.GiveHealth(_player, healing, false);
		}

		/// <summary>
		/// Stores the radius used by Explode, serialization and the gizmo, and scales the object
		/// uniformly to match. Because the distance collider sits on this transform, its world
		/// radius also becomes 0.05 × radius.
		/// </summary>
		protected void SetRadius(float radius)
		{
			_radius = radius;

			transform.localScale = new Vector3(_radius, _radius, _radius);
		}

		/// <summary>
		/// Returns the distance from a world point to the nearest of the box's four corners,
		/// computed in the box's local space; squared distances are compared and only the smallest
		/// is rooted.
		/// </summary>
		protected float GetClosestDistanceToBoxCollider(BoxCollider2D collider, Vector2 point)
		{
			point = collider.transform.InverseTransformPoint(point);

			Vector2 center = collider.offset;
			Vector2 extent = collider.size * 0.5f;

			float distance = Vector2.SqrMagnitude(new Vector2(center.x - extent.x, center.y + extent.y) - point); // Top Left
			distance = Mathf.Min(distance, Vector2.SqrMagnitude(new Vector2(center.x + extent.x, center.y + extent.y) - point)); // Top Right
			distance = Mathf.Min(distance, Vector2.SqrMagnitude(new Vector2(center.x - extent.x, center.y - extent.y) - point)); // Bottom Left
			distance = Mathf.Min(distance, Vector2.SqrMagnitude(new Vector2(center.x + extent.x, center.y - extent.y) - point)); // Bottom Right

			return Mathf.Sqrt(distance);
		}

		/// <summary>
		/// Plays the visuals and sound, waits duration, then removes the object. The authority
		/// destroys it through DestroyNetworkObjectServer; other machines only hide their copy.
		/// Particles and sound are stopped afterwards so a reused instance starts silent and
		/// without particles.
		/// </summary>
		protected IEnumerator DelayedDeactivate()
		{
			transform.eulerAngles = new Vector3(-90.0f, 0.0f, 0.0f);

			if(_particleSystem != null)
			{
				_particleSystem.Play(true);
			}

			if(_audioSource != null)
			{
				_audioSource.Play();
			}

			yield return new WaitForSeconds(duration);

			if (localAuthority)
			{
				DestroyNetworkObjectServer(this);
			}
			else
			{
				gameObject.SetActive(false);
			}

			if (_particleSystem != null)
			{
				_particleSystem.Stop(true);
			}

			if(_audioSource != null)
			{
				_audioSource.Stop();
			}
		}

		protected void OnDrawGizmos()
		{
			// Editor-only outline of the current radius.
			Gizmos.DrawWireSphere(GetComponent<Transform>().position, _radius);
		}
	}
}

/*
 * Spawns an effect through EffectsManager where the projectile hits a wall, a door or a damage
 * receiver, and each surface can be switched on or off. Awake resolves the prefab to an id once,
 * so each hit only passes that id, a position and a rotation. The effect is placed at the contact
 * point, moved along the normal by offsetDistance, at the projectile's own z. Its rotation is
 * picked by orientationType.
 */
using System;
using UnityEngine;
using Utilities.Extensions;
using Utilities.Singletons;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Create Effect On Contact")]
	public class CreateEffectOnContact : ProjectileNode
	{
		//SERIALIZED
		[EnumMask]
		public DamageReceiverCollisionFlags collisionFlags = ~(DamageReceiverCollisionFlags.ProjectileEnemy | DamageReceiverCollisionFlags.ProjectileTeammate);
		public bool createEffectOnHitDoor = true;

		public Effect effectPrefab;
		public CreateEffectOnContactOrientationType orientationType;
		public float offsetDistance;

		public bool createEffectOnHitWall;

		//NON-SERIALIZED
		protected int _effectPrefabId;
		
		//PROPERTIES
		public override DamageReceiverCollisionFlags damageReceiverCollisionFlags { get { return collisionFlags; } }
		/// <summary>
		/// Set once in Awake; CreateEffect reads the rotation and z from it.
		/// </summary>
		public Transform transform { get; protected set; }

		//ProjectileNode
		protected override void Awake()
		{
			base.Awake();

			transform = GetComponent<Transform>();
			// Resolving the id here means no lookup happens on each hit.
			_effectPrefabId = EffectsManager.instance.GetEffectId(effectPrefab);
		}

		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			if (type == TankSpawnedItemEventListenerType.OnHitWall)
				return createEffectOnHitWall;

			if (type == TankSpawnedItemEventListenerType.OnHitDoor)
				return createEffectOnHitDoor;

			return type == TankSpawnedItemEventListenerType.OnHitDamageReceiverCollision && (int)damageReceiverCollisionFlags != 0;
		}

		public override bool OnHitWall(Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
		{
			CreateEffect(point, normal);
			return false;
		}

		public override bool OnHitDoor(Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
		{
			CreateEffect(point, normal);
			return false;
		}

		public override bool OnHitDamageReceiverCollision(DamageReceiverCollision collision, Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
		{
			CreateEffect(point, normal);
			return false;
		}

		//Internal
		protected void CreateEffect(Vector2 point, Vector2 normal)
		{
			Quaternion rotation;
			switch (orientationType)
			{
				case CreateEffectOnContactOrientationType.Rotation:	rotation = transform.rotation;																									break;
				// LookRotation with +z as forward and the normal as up turns the effect's up axis
				// toward the surface normal in the 2D plane.
				case CreateEffectOnContactOrientationType.Normal:	rotation = Quaternion.LookRotation(Vector3.forward, normal);													break;
				case CreateEffectOnContactOrientationType.Random:	rotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 360f));										break;
				// Any other orientation value gets no rotation.
				default:											rotation = Quaternion.identity;																									break;
			}

			// For example, point (2,3) with normal (0,1) and offsetDistance 0.5 gives (2,3.5). A
			// negative offset places the effect inside the surface.
			var pointOffset = normal * offsetDistance;
			var position = new Vector3(point.x + pointOffset.x, point.y + pointOffset.y, transform.position.z);
			EffectsManager.instance.CreateEffect(_effectPrefabId, position, rotation);
		}
	}
}

/*
 * Bounces a projectile off walls, doors and damage-receiver colliders, and ReceivesMessageType
 * chooses which of those surfaces it reacts to. Each of the three hit handlers passes the contact
 * normal to Reflect and returns false. Reflect mirrors the velocity about the normal, then either
 * turns the rotation by the bounce angle or points it along the new velocity. It can also reset
 * the projectile's timer from a fire curve.
 */
using UnityEngine;
using Utilities.Extensions;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Bounce")]
	public class Bounce : ProjectileNode
	{
		[EnumMask]
		public DamageReceiverCollisionFlags collisionFlags = ~(DamageReceiverCollisionFlags.ProjectileEnemy | DamageReceiverCollisionFlags.ProjectileTeammate);
		public bool bounceOffDoors = true;
		public bool bounceOffWalls;
		
		[Header("Advanced")]
		public bool orientRotationToVelocity;
		public bool overrideTime;
		public TankTurretFireCurve overrideTimeAmount;

		/// <summary>
		/// These limits come from overrideTimeAmount even when overrideTime is false.
		/// </summary>
		public override float maxTime													{ get { return TankTurretFireCurveMaxValue(overrideTimeAmount); } }
		public override float maxHoldTime												{ get { return TankTurretFireCurveMaxTime(overrideTimeAmount, TankTurretFireCurveType.HoldTime); } }
		public override int maxShots													{ get { return Mathf.FloorToInt(TankTurretFireCurveMaxTime(overrideTimeAmount, TankTurretFireCurveType.Shots)); } }
		public override DamageReceiverCollisionFlags damageReceiverCollisionFlags		{ get { return collisionFlags; } }

		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			if (type == TankSpawnedItemEventListenerType.OnHitWall)
				return bounceOffWalls;

			if (type == TankSpawnedItemEventListenerType.OnHitDoor)
				return bounceOffDoors;
			
			// With an all-zero mask the node asks for no receiver collisions at all.
			return type == TankSpawnedItemEventListenerType.OnHitDamageReceiverCollision && (int)collisionFlags != 0;
		}

		public override bool OnHitWall(Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
		{
			Reflect(normal, ref velocity, ref rotation);
			return false;
		}

		public override bool OnHitDoor(Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
		{
			Reflect(normal, ref velocity, ref rotation);
			return false;
		}

		public override bool OnHitDamageReceiverCollision(DamageReceiverCollision collision, Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
		{
			Reflect(normal, ref velocity, ref rotation);
			return false;
		}

		protected void Reflect(Vector2 normal, ref Vector2 velocity, ref float rotation)
		{
			// The old velocity is kept so the turn angle between it and the reflected velocity can
			// be measured.
			var tempVelocity = velocity;
			velocity = Vector2.Reflect(velocity, normal);

			// Vector2.Angle is unsigned (0 to 180), so a sign is taken from a dot product. In the
			// oriented branch, a new velocity of (1,0) gives an angle of 90 from up and a sign of
			// +1 against right, so rotation becomes -90.
			if (!orientRotationToVelocity)
				rotation += Vector2.Angle(tempVelocity, velocity) * Mathf.Sign(Vector2.Dot(normal.Perpendicular(), velocity));
			else
				rotation = Vector2.Angle(Vector2.up, velocity) * -Mathf.Sign(Vector2.Dot(Vector2.right, velocity));
			
			// The projectile's elapsed time is overwritten with the curve's evaluated value, so
			// the timer restarts from that value on every bounce.
			if (overrideTime)
				_tankSpawnedItem.SetTime(EvaluateTankTurretFireCurve(overrideTimeAmount));
		}
	}
}

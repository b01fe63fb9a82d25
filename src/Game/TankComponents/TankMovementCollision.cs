using System;

using Utilities.Extensions;

using UnityEngine;

using Object = UnityEngine.Object;

namespace Game.TankComponents
{
	/// <summary>
	/// Moves a circle through the world, sliding along at most one obstacle per step before
	/// stopping.
	/// </summary>
	public class TankMovementCollision : MonoBehaviour, IFloorMovementReceiver
	{
		public const int collisionMask = 21409808;
		
		/// <summary>
		/// Shared scratch buffers: at most ten hits are considered, and callers must not run casts
		/// concurrently.
		/// </summary>
		protected static RaycastHit2D[] _collisions = new RaycastHit2D[10];
		protected static Collider2D[]   _overlapping = new Collider2D[10];
		
		
		public float radius;
		
		
		public Transform transform { get; protected set; }
		
		public Vector2 floorMovementThisFrame { get; protected set; }
		
		public int movementFrame { get; protected set; }
		
		
		protected void Awake()
		{
			transform = GetComponent<Transform>();
		}
		
		
		public void Move(Vector2 move)
		{
			this.PerformMove(move);
		}
		
		public void ReplayMove(Vector2 move)
		{
			this.PerformMove(move);
		}
		
		public void AddFloorMovement(Vector2 movement)
		{
			this.floorMovementThisFrame += movement;
		}
		
		public void Clear()
		{
			this.floorMovementThisFrame = Vector2.zero;
		}
		
		
		protected void PerformMove(Vector2 move)
		{
			if (move.IsNearlyZero())
				return;
			
			// start by computing how long we're moving for
			float length = move.magnitude;
			Vector2 initialNormal;
			// length is nonzero here because near-zero moves returned above.
			Vector2 normal = initialNormal = move / length;
			
			Vector2 position = transform.position;
			
			// The cast is 2D, so z is saved and restored unchanged.
			float height = transform.position.z;
			
			// Two passes allow one slide along a surface after the first hit; a second wall stops
			// the move there.
			for (int iteration = 0; iteration < 2; ++iteration)
			{
				// find all the things we're going to run into trying to move
				int count = Physics2D.CircleCastNonAlloc(position, radius, normal, _collisions, length, collisionMask);
				
				// find the first thing we're moving into head-on
				RaycastHit2D firstCollision = new RaycastHit2D();
				for (int collisionIndex = 0; collisionIndex < count; ++collisionIndex)
				{
					RaycastHit2D collision = _collisions[collisionIndex];
					// Hits at nearly grazing or facing-away angles are ignored so the tank can
					// slide alongside walls without snagging.
					if (!(Vector2.Dot(collision.normal, normal) > -0.05f))
					{
						firstCollision = collision;
						break;
					}
				}
				
				// if we don't run into anything, we're done
				if (firstCollision.collider == null)
				{
					position += normal * length;
					break;
				}
				
				// create a matrix to go from the plane we hit to world space
				Matrix4x4 planeMatrix = Matrix4x4.TRS(firstCollision.point, Quaternion.LookRotation(Vector3.back, firstCollision.normal), Vector3.one);
				
				// figure out our position in the plane and how far away the plane is
				Vector2 flatSubjectPosition = (Vector2)planeMatrix.inverse.MultiplyPoint(position);
				// Plane local y is distance from the surface, so fixing it at radius places the
				// circle touching the wall.
				flatSubjectPosition.y = radius;
				Vector2 collisionPosition = (Vector2)planeMatrix.MultiplyPoint(flatSubjectPosition);
				// Remaining travel is what's left after reaching the contact point.
				length -= Vector2.Distance(position, collisionPosition);
				position = collisionPosition;
				
				// if we don't have any legnth to move, we're done
				if (length <= 0f)
					break;
				
				// pick a direction perpendicular to the plane to move in more or less the direction we were going
				Vector2 planePerpendicular = firstCollision.normal.Perpendicular();
				// Of the two tangents, take the one closer to the current direction.
				if (Vector2.Dot(planePerpendicular, normal) > 0f)
					normal = planePerpendicular;
				else
					normal = -planePerpendicular;
				
				// if the new direction is backwards from our original movement direction, we're blocked and are done
				if (Vector2.Dot(initialNormal, normal) < -0.05f)
				{
					// Leaving the loop here keeps the position at the contact point.
					normal = Vector2.zero;
					break;
				}
			}
			
			transform.position = new Vector3(position.x, position.y, height);
		}
	}
}

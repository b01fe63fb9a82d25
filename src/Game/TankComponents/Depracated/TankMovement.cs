using System;
using UnityEngine;
using Utilities.Extensions;

namespace Game.TankComponents.Depracated
{
	/// <summary>
	/// Tracks height on the z axis over 2D physics: it sets a grounded or airborne state from floor
	/// colliders and slides along walls as it moves.
	/// </summary>
	public class TankMovement : MonoBehaviour, IFloorMovementReceiver
	{
		public float gravity;
		public float radius;
		public float radiusPadding;
		public float floorRadius;
		public float stepUpHeight;
		public float stepDownHeight;

		[NonSerialized]
		public Stats stats;
		[NonSerialized]
		public Vector2 velocity;
		[NonSerialized]
		public float fallVelocity;

		public new Transform transform { get; protected set; }
		public TankMovementState state { get; protected set; }

		/// <summary>
		/// Buffers shared by every instance; each physics query keeps only its first 10 results.
		/// </summary>
		protected static RaycastHit2D[] _collisions = new RaycastHit2D[10];
		protected static Collider2D[] _overlapping = new Collider2D[10];

		protected Vector2 _floorMovement;

		protected void Awake()
		{
			transform = GetComponent<Transform>();
		}

		public void UpdateMovement(Vector2 moveInput, float time)
		{
		}

		public void UpdateFallVelocity()
		{
			// Fall speed is kept only while airborne and is cleared to zero on landing.
			if (state == TankMovementState.Grounded)
			{
				fallVelocity = 0;
			}
			else
			{
				// Gravity pushes fall velocity positive, so z goes up (toward the floor) while the
				// tank is in the air.
				fallVelocity += gravity * Time.deltaTime;
			}
		}

		public void UpdateVerticalPosition()
		{
			if (state == TankMovementState.Airborn)
			{
				transform.position += new Vector3(0, 0, fallVelocity * Time.deltaTime);
			}

			UpdateFloor();
		}

		public void AddFloorMovement(Vector2 movement)
		{
			_floorMovement += movement;
		}

		protected void UpdateFloor()
		{
			// Checks for floors on layer 11 only; when none overlap, the state and z are left as
			// they were.
			var overlapCount = Physics2D.OverlapCircleNonAlloc(transform.position, floorRadius, _overlapping, (1 << 11));

			if (overlapCount == 0)
			{
				return;
			}

			var groundedZ = float.PositiveInfinity;

			for (int i = 0; i < overlapCount; i++)
			{
				// The lowest bounds-center z among the overlapping floors is taken as the floor
				// height.
				groundedZ = Mathf.Min(_overlapping[i].bounds.center.z, groundedZ);
			}

			// Once grounded, the tank can follow a drop of up to stepDownHeight and stay on the
			// floor instead of turning airborne.
			var checkZ = state == TankMovementState.Grounded ? transform.position.z + stepDownHeight : transform.position.z;

			if (checkZ < groundedZ)
			{
				state = TankMovementState.Airborn;
			}

			else
			{
				state = TankMovementState.Grounded;

				var pos = transform.position;
				// Snaps the tank onto the floor height when it lands.
				pos.z = groundedZ;
				transform.position = pos;
			}
		}

		protected void Move(Vector2 move)
		{
			var speed = move.magnitude;
			// A zero move divides by zero here, which gives a NaN direction.
			var direction = move / speed;

			var initialVelocity = direction;
			// Allows at most two casts: the first move plus one slide along a wall.
			var bounceCount = 2;

			var predictedPosition = (Vector2)transform.position;
			var positionZ = transform.position.z;

			for (int i = 0; i < bounceCount; i++)
			{
				var collisionCount = Physics2D.CircleCastNonAlloc(predictedPosition, radius - radiusPadding, direction, _collisions, speed, (1 << 4) | (1 << 12) | (1 << 13) | (1 << 15) | (1 << 17) | (1 << 18) | (1 << 22));

				var collision = default(RaycastHit2D);

				// find the first wall we hit
				for (int j = 0; j < collisionCount; j++)
				{
					var hit = _collisions[j];

					// Skips layer-12 obstacles that the tank can step up onto, and any surface it
					// is not moving into, using a small tolerance.
					if ((hit.collider.gameObject.layer == 12 && hit.transform.position.z + stepUpHeight >= positionZ) ||
						Vector2.Dot(hit.normal, direction) > -.05f)
					{
						continue;
					}

					collision = hit;
					break;
				}

				// no collision, move through
				if (collision.collider == null)
				{
					predictedPosition += direction * speed;
					break;
				}

				// transform the problem so the collision point is at (0, 0)
				var localSpaceToProblem = Matrix4x4.TRS(collision.point, Quaternion.LookRotation(Vector3.back, collision.normal), Vector3.one);
				var problemToLocalSpace = localSpaceToProblem.inverse;

				// get our position in this coordinate space and set the y component to the radius
				var localPosition = (Vector2)problemToLocalSpace.MultiplyPoint(predictedPosition);
				// The tank's center is put one radius away from the wall, along the wall normal.
				localPosition.y = radius;

				// get the closest point to our movement from our simlpified position
				var intersection = (Vector2)localSpaceToProblem.MultiplyPoint(localPosition);

				// get the distance we've traveled till the intersection and subtract that from the distance we have left to move
				speed -= Vector2.Distance(predictedPosition, intersection);

				// if we hit the collision at the end of our movement, stop
				if (speed <= 0)
				{
					break;
				}

				// slide along the collision surface to get the new direction
				var reflectedY = collision.normal.Perpendicular();

				// ensure the direction is the side heading towards the movement direction
				if (Vector2.Dot(reflectedY, direction) > 0)
				{
					direction = reflectedY;
				}
				else
				{
					direction = -reflectedY;
				}

				// if the movement is trying to go back into the same collider, stop
				if (Vector2.Dot(initialVelocity, direction) < -.05f)
				{
					direction = Vector2.zero;
					break;
				}
			}

			// Movement keeps z unchanged; only UpdateFloor changes height.
			transform.position = new Vector3(predictedPosition.x, predictedPosition.y, positionZ);
		}

		protected Vector2 ConsumeFloorMovement()
		{
			// Returns the movement gathered so far and clears it, so each amount is used only
			// once.
			var movement = _floorMovement;
			_floorMovement = Vector2.zero;
			return movement;
		}
	}
}

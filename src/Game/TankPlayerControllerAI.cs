/*
 * Moves, aims and fires a tank according to a mode. The mode starts as random wandering and is
 * switched by MoveToPoint, MoveInVolume or AttackPlayer. The base Update reads the overrides here
 * every frame: move and aim input are always reported, firing depends on the mode, and the
 * rotation argument is ignored, so every direction is in world space. Random directions are
 * resampled at fixed intervals. Point and volume modes steer toward targetPoint and stop within
 * minPointDistance, and attack mode chases or backs away from the target and aims with lead.
 */
using BackendPlatform.ClientModels;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// Provides an AI controller for tanks
	/// </summary>
	public class TankPlayerControllerAI : TankPlayerController
	{
		/// <summary>
		/// In MoveToPoint mode with a targetPlayer set, this limits how far the AI will stray from
		/// that player.
		/// </summary>
		[Header("Path AI Settings")]
		public float maxDistanceFromTargetPlayer;
		/// <summary>
		/// Arrival radius: within this distance of targetPoint, movement stops or a new volume
		/// point is picked.
		/// </summary>
		public float minPointDistance;

		/// <summary>
		/// Seconds between resampling the random move direction, aim direction and fire coin flip.
		/// </summary>
		[Header("Random AI Settings")]
		public float moveDirectionUpdateInterval;
		public float aimDirectionUpdateInterval;
		public float firingInputUpdateInterval;
		
		/// <summary>
		/// Closer than this, attack mode backs away from the target instead of approaching.
		/// </summary>
		[Header("Attack AI Settings")]
		public float minPlayerDistance;
		/// <summary>
		/// Projectile speed passed to the lead-aim solver.
		/// </summary>
		public float projectileSpeed;

		/// <summary>
		/// Gets the target player.
		/// </summary>
		public TankPlayer targetPlayer { get; set; }

		/// <summary>
		/// Gets the target point.
		/// </summary>
		public Vector2 targetPoint { get; protected set; }

		/// <summary>
		/// Gets the target rectangle volume.
		/// </summary>
		public Rect moveVolume { get; protected set; }

		protected TankPlayerControllerAIMode _mode = TankPlayerControllerAIMode.MoveRandom;

		protected Vector2 _moveDirection;
		protected Vector2 _aimDirection;
		protected bool _firingInput;

		/// <summary>
		/// Time.time deadlines; they start at 0, so the first frame samples new values.
		/// </summary>
		protected float _nextMoveDirectionUpdateTime;
		protected float _nextAimDirectionUpdateTime;
		protected float _nextFiringInputUpdateTime;

		/// <summary>
		/// Updates the target position to move to, default path method
		/// </summary>
		public void MoveToPoint(Vector2 point)
		{
			// targetPlayer is kept and acts as the leash in UpdateMoveInputToTargetPoint.
			targetPoint = point;
			_mode = TankPlayerControllerAIMode.MoveToPoint;
		}

		/// <summary>
		/// Updates the target volume to move randomly in
		/// </summary>
		public void MoveInVolume(Rect volume)
		{
			moveVolume = volume;
			_mode = TankPlayerControllerAIMode.MoveInVolume;
			// The first point is picked immediately, so the tank starts moving on the next frame.
			targetPoint = GetTargetPointInMoveVolume();
		}

		/// <summary>
		/// Updates the target tank to track and attack
		/// </summary>
		public void AttackPlayer(TankPlayer player)
		{
			targetPlayer = player;
			_mode = TankPlayerControllerAIMode.AttackTargetPlayer;
		}

		protected override bool IsMoveInput()
		{
			// Always true, so Update forwards the vector even when it is zero; normalizing a zero
			// vector leaves it zero.
			return true;
		}

		protected override bool IsAimInput()
		{
			return true;
		}

		/// <summary>
		/// Random mode fires on a coin flip redrawn at each interval. Attack mode fires while the
		/// target's tank is present. Every other mode never fires.
		/// </summary>
		protected override bool IsFiringInput()
		{
			if (_mode == TankPlayerControllerAIMode.MoveRandom)
			{
				if (Time.time > _nextFiringInputUpdateTime)
				{
					_nextFiringInputUpdateTime = Time.time + firingInputUpdateInterval;
					_firingInput = Random.Range(0, 2) == 0;
				}
				return _firingInput;
			}
			else if (_mode == TankPlayerControllerAIMode.AttackTargetPlayer)
			{
				if (targetPlayer != null)
				{
					return !targetPlayer.tank.isNullReference;
				}
				return false;
			}

			return false;
		}

		protected override Vector2 UpdateMoveInput(Quaternion rotation)
		{
			switch (_mode)
			{
				case TankPlayerControllerAIMode.MoveRandom:
					return UpdateMoveInputRandom();
				case TankPlayerControllerAIMode.MoveToPoint:
					return UpdateMoveInputToTargetPoint();
				case TankPlayerControllerAIMode.MoveInVolume:
					return UpdateMoveInputInVolume();
				case TankPlayerControllerAIMode.AttackTargetPlayer:
					return UpdateMoveInputToTargetPlayer();
				default:
					return Vector2.zero;
			}
		}

		/// <summary>
		/// Only random and attack modes aim; the point and volume modes return zero.
		/// </summary>
		protected override Vector2 UpdateAimInput(Quaternion rotation)
		{
			switch (_mode)
			{
				case TankPlayerControllerAIMode.MoveRandom:
					return UpdateAimInputRandom();
				case TankPlayerControllerAIMode.AttackTargetPlayer:
					return UpdateAimInputToTargetPlayer();
				default:
					return Vector2.zero;
			}
		}

		protected Vector2 UpdateMoveInputRandom()
		{
			if (Time.time > _nextMoveDirectionUpdateTime)
			{
				_nextMoveDirectionUpdateTime = Time.time + moveDirectionUpdateInterval;
				// Uniform angle; (sin, cos) gives a unit vector where 0 points along +y and π/2
				// gives (1, 0).
				float angle = Random.Range(0f, 2 * Mathf.PI);
				_moveDirection = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
			}
			return _moveDirection;
		}

		protected Vector2 UpdateAimInputRandom()
		{
			if (Time.time > _nextAimDirectionUpdateTime)
			{
				_nextAimDirectionUpdateTime = Time.time + aimDirectionUpdateInterval;
				float angle = Random.Range(0f, 2 * Mathf.PI);
				_aimDirection = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
			}
			return _aimDirection;
		}

		protected Vector2 UpdateMoveInputToTargetPoint()
		{
			if (targetPlayer != null)
			{
				if (!targetPlayer.tank.isNullReference)
				{
					Vector2 targetPlayerPosition = targetPlayer.tank.transform.position;
					float selfMagnitudeSqr = Vector2.SqrMagnitude(tank.localPosition - targetPlayerPosition);
					float targetMagnitudeSqr = Vector2.SqrMagnitude(targetPlayerPosition - targetPoint);

					// Stops and waits when this tank is beyond the leash from the target player
					// and the point is even farther from that player. For example, with a leash of
					// 10, a tank 12 away and a point 20 away, it halts; with the point 5 away, it
					// keeps moving.
					if (selfMagnitudeSqr > maxDistanceFromTargetPlayer * maxDistanceFromTargetPlayer && targetMagnitudeSqr > selfMagnitudeSqr)
					{
						return Vector2.zero;
					}
				}
			}

			return MoveToPoint(minPointDistance);
		}

		protected Vector2 UpdateMoveInputInVolume()
		{
			// On arrival, a new random point is chosen, and MoveToPoint then steers toward it in
			// the same frame.
			if (Vector2.SqrMagnitude(tank.localPosition - targetPoint) < (minPointDistance * minPointDistance))
			{
				targetPoint = GetTargetPointInMoveVolume();
			}
			return MoveToPoint(minPointDistance);
		}

		protected Vector2 UpdateMoveInputToTargetPlayer()
		{
			if (targetPlayer == null || targetPlayer.tank.isNullReference)
			{
				return Vector2.zero;
			}

			targetPoint = targetPlayer.tank.transform.position;
			Vector2 aimDirection = targetPoint - tank.localPosition;
			float magnitude = aimDirection.sqrMagnitude;
			// Inside minPlayerDistance the tank backs away; when exactly on top of the target it
			// moves up so the direction is defined.
			if (magnitude < (minPlayerDistance * minPlayerDistance))
			{
				if (Mathf.Approximately(magnitude, 0))
				{
					_moveDirection = Vector2.up;
				}
				else
				{
					_moveDirection = -aimDirection.normalized;
				}
			}
			else
			{
				_moveDirection = aimDirection.normalized;
			}

			return _moveDirection;
		}

		protected Vector2 UpdateAimInputToTargetPlayer()
		{
			if (targetPlayer == null || targetPlayer.tank.isNullReference)
			{
				return Vector2.zero;
			}

			// Leads the target by its velocity, treating the shooter as stationary.
			return ProjectileIntersection.CalculateAimDirection(tank.localPosition, targetPlayer.tank.transform.position, targetPlayer.tank.velocity, Vector3.zero, projectileSpeed, 0f);
		}

		protected Vector2 GetTargetPointInMoveVolume()
		{
			// Uniform random point within the rectangle.
			return new Vector2(Random.Range(moveVolume.xMin, moveVolume.xMax), Random.Range(moveVolume.yMin, moveVolume.yMax));
		}

		protected Vector2 MoveToPoint(float minDistance)
		{
			Vector2 dir = targetPoint - tank.localPosition;
			// Returns zero inside the arrival radius; otherwise it caches and returns the unit
			// direction.
			if (Vector2.SqrMagnitude(dir) < minDistance * minDistance)
			{
				return Vector2.zero;
			}
			_moveDirection = dir.normalized;
			return _moveDirection;
		}
	}
}

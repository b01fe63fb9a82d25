using UnityEngine;

namespace Game
{
	/// <summary>
	/// An effect thrown out along the floor: it travels from where it was dropped to a point
	/// distance away in animationTime, reflecting off walls on bounceMask, while it hops with
	/// gravity, each hop bouncePercentage as long as the last. Nothing here is random, so the same
	/// drop lands alike on every peer.
	/// </summary>
	public abstract class BouncingDropEffect : Effect
	{
		protected const int maxWallBounces = 4;

		/// <summary>
		/// Height above the floor the effect rests at (negative z is up).
		/// </summary>
		public float floorPadding = 0.1f;

		protected float _animationTime;
		protected float _lastReceivedAnimationTime;

		protected float _distance;
		protected float _gravity;
		protected float _bouncePercentage;
		protected int _bounces;
		protected float _firstHopTime;

		protected Vector2[] _pathPoints = new Vector2[maxWallBounces + 2];
		protected float[] _pathDistances = new float[maxWallBounces + 2];
		protected int _pathPointCount;

		protected static RaycastHit2D[] _wallHits = new RaycastHit2D[4];

		/// <summary>
		/// The wall layers the effect reflects off: 12, 13 and 24.
		/// </summary>
		public virtual int bounceMask
		{
			get { return Projectile.wallCollisionMask; }
		}

		public void Drop(Vector2 direction, float distance, float animationTime, int bounces, float gravity, float bouncePercentage)
		{
			_distance = distance;
			_animationTime = animationTime;
			_lastReceivedAnimationTime = 0.0f;
			_bounces = Mathf.Max(bounces, 0);
			_gravity = gravity;
			_bouncePercentage = bouncePercentage;

			// Hop k lasts bouncePercentage^k of the first; together they fill the animation time.
			float hops = 0.0f;
			for (int i = 0; i <= _bounces; i++)
			{
				hops += Mathf.Pow(_bouncePercentage, i);
			}
			_firstHopTime = hops > 0.0f ? _animationTime / hops : _animationTime;

			// The floor path, reflected at each wall it meets.
			Vector2 position = transform.position;
			float remaining = distance;
			_pathPoints[0] = position;
			_pathDistances[0] = 0.0f;
			_pathPointCount = 1;

			while (remaining > 0.0f && _pathPointCount < _pathPoints.Length - 1)
			{
				int hitCount = Physics2D.RaycastNonAlloc(position, direction, _wallHits, remaining, bounceMask);
				int hit = -1;

				for (int i = 0; i < hitCount; i++)
				{
					if (_wallHits[i].distance > 0.0f && (hit < 0 || _wallHits[i].distance < _wallHits[hit].distance))
					{
						hit = i;
					}
				}

				if (hit < 0)
				{
					break;
				}

				position += direction * _wallHits[hit].distance;
				remaining -= _wallHits[hit].distance;
				direction = Vector2.Reflect(direction, _wallHits[hit].normal);

				_pathPoints[_pathPointCount] = position;
				_pathDistances[_pathPointCount] = distance - remaining;
				_pathPointCount++;
			}

			_pathPoints[_pathPointCount] = position + direction * remaining;
			_pathDistances[_pathPointCount] = distance;
			_pathPointCount++;

			SetPose(0.0f);
		}

		/// <summary>
		/// Places the effect where it is at this time of the drop, reporting the bounces passed
		/// since the last call.
		/// </summary>
		public virtual void UpdateDropAnimation(float time)
		{
			float previousTime = _lastReceivedAnimationTime;
			_lastReceivedAnimationTime = time;

			if (time <= previousTime)
			{
				SetPose(Mathf.Min(time, _animationTime));
				return;
			}

			// Floor bounces end every hop but the last.
			float hopEnd = 0.0f;
			for (int i = 0; i < _bounces; i++)
			{
				hopEnd += _firstHopTime * Mathf.Pow(_bouncePercentage, i);

				if (hopEnd > previousTime && hopEnd <= time)
				{
					OnBounceOnFloor();
				}
			}

			for (int i = 1; i < _pathPointCount - 1; i++)
			{
				float wallTime = _distance > 0.0f ? _pathDistances[i] / _distance * _animationTime : 0.0f;

				if (wallTime > previousTime && wallTime <= time)
				{
					OnBounceOnWall();
				}
			}

			SetPose(Mathf.Min(time, _animationTime));
		}

		public virtual void SnapToEndPosition()
		{
			_lastReceivedAnimationTime = _animationTime;
			SetPose(_animationTime);
		}

		protected virtual void OnBounceOnFloor()
		{
		}

		protected virtual void OnBounceOnWall()
		{
		}

		protected void SetPose(float time)
		{
			float travelled = _animationTime > 0.0f ? _distance * time / _animationTime : _distance;
			Vector2 position = _pathPoints[_pathPointCount - 1];

			for (int i = 1; i < _pathPointCount; i++)
			{
				if (travelled <= _pathDistances[i])
				{
					float length = _pathDistances[i] - _pathDistances[i - 1];
					float t = length > 0.0f ? (travelled - _pathDistances[i - 1]) / length : 1.0f;
					position = Vector2.Lerp(_pathPoints[i - 1], _pathPoints[i], t);
					break;
				}
			}

			// Height within the current hop: h = v t - g t^2 / 2, with v = g T / 2 for a hop of T.
			float height = 0.0f;
			float hopStart = 0.0f;
			for (int i = 0; i <= _bounces; i++)
			{
				float hopTime = _firstHopTime * Mathf.Pow(_bouncePercentage, i);

				if (time < hopStart + hopTime)
				{
					float t = time - hopStart;
					height = 0.5f * _gravity * t * (hopTime - t);
					break;
				}

				hopStart += hopTime;
			}

			transform.position = new Vector3(position.x, position.y, -floorPadding - height);
		}
	}
}

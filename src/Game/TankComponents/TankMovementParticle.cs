/*
 * Spawns a particle effect from settings under the tank and plays it only while the tank moves
 * fast enough, measured in the tank's previous-frame local axes.
 */
using System;

using Game.TankComponents.Settings;

using UnityEngine;

namespace Game.TankComponents
{
	public class TankMovementParticle : MonoBehaviour
	{
		[Header("Particle Settings")]
		public MovementParticles movementParticleSettings;
		
		[Header("Emission Settings")]
		
		public float minimumForwardMoveSpeed;
		public float minimumSlideMoveSpeed;
		
		public Transform transform { get; protected set; }
		
		protected ParticleSystem _particle;
		protected Matrix4x4 _previousLocation;
		
		
		protected void Awake()
		{
			transform = GetComponent<Transform>();
			
			if (movementParticleSettings != null && movementParticleSettings.particleSystem != null)
				this._particle = UnityEngine.Object.Instantiate(movementParticleSettings.particleSystem);
			// With no settings or prefab, nothing is spawned and LateUpdate returns at once.
			if (this._particle == null)
				return;
			Transform particleTransform = this._particle.transform;
			particleTransform.parent = this.transform;
			particleTransform.localPosition = Vector3.zero;
			particleTransform.localRotation = Quaternion.identity;
			this._previousLocation = this.transform.worldToLocalMatrix;
		}

		protected void LateUpdate()
		{
			if (_particle == null)
				return;
			
			// Mapping the current position into last frame's local space yields this frame's
			// displacement along the old x and y axes.
			Vector2 localVelocity = _previousLocation.MultiplyPoint(transform.position);
			
			// Each threshold is a speed times frame time, and a threshold of zero or less disables
			// its test. Example: 2 units per second at 0.02 s needs more than 0.04 units.
			bool slideMove = minimumForwardMoveSpeed > 0f && Mathf.Abs(localVelocity.y) > minimumForwardMoveSpeed * Time.deltaTime;
			bool forwardMove = minimumSlideMoveSpeed > 0f && Mathf.Abs(localVelocity.x) > minimumSlideMoveSpeed * Time.deltaTime;
			
			if (forwardMove || slideMove)
			{
				if (!_particle.isPlaying)
					_particle.Play();
			}
			else
			{
				if (_particle.isPlaying)
					_particle.Stop();
			}
			
			_previousLocation = this.transform.worldToLocalMatrix;
		}
	}
}

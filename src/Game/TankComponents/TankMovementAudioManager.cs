/*
 * Drives engine drive and idle sounds each frame from how far the tank moved compared with its top
 * speed, crossfading idle against drive.
 */
using Utilities.Singletons;

using UnityEngine;

namespace Game.TankComponents
{
	public class TankMovementAudioManager : MonoBehaviour
	{
		[Header("Audio Sources")]
		public AudioSource driveAudioSource;
		public AudioSource idleAudioSource;
		
		[Header("Volume Settings")]
		public float overallDriveVolume = 1f;
		public float overallIdleVolume = 1f;
		
		[Header("Pitch Settings")]
		public FloatRange normalizedVolumeVelocityRange;
		public FloatRange drivePitchRange;
		public FloatRange driveVolumeRange;
		
		public Transform transform { get; protected set; }
		
		protected Avatar.Tank _tankAvatar;
		protected Vector2 _previousPosition;
		
		
		protected void Awake()
		{
			transform = GetComponent<Transform>();
			_tankAvatar = GetComponent<Avatar.Tank>();
		}

		protected void LateUpdate()
		{
			if (_tankAvatar.movement.stats == null)
				return;
			
			// This is the frame's distance over the farthest top speed allows, clamped to 0..1.
			// Example: maxVelocity 10 and a 0.02 s frame allow 0.2 units, so moving 0.1 gives 0.5.
			float normalizedVelocity = Mathf.Clamp01((Vector2.Distance(transform.position, _previousPosition) / (_tankAvatar.movement.stats.maxVelocity * Time.deltaTime)));
			
			float volume = driveVolumeRange.LerpUnclamped(normalizedVolumeVelocityRange.InverseLerp(normalizedVelocity));
			// A tank avatar with no parent mutes both sources.
			float hasParent = _tankAvatar.transform.parent != null ? 1 : 0;
			
			if (driveAudioSource != null)
			{
				driveAudioSource.pitch = drivePitchRange.LerpUnclamped(normalizedVelocity);
				driveAudioSource.volume = volume * overallDriveVolume * hasParent;
			}
			
			if (idleAudioSource != null)
			{
				// Idle takes the remaining share of the drive volume, floored at zero.
				idleAudioSource.volume = Mathf.Max((1f - volume) * overallIdleVolume * hasParent, 0f);
			}
			
			// Saved for the next frame's distance measurement.
			_previousPosition = transform.position;
		}
	}
}

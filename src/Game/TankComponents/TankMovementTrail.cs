/*
 * Spawns a trail renderer prefab from settings and attaches it at the tank's origin with no local
 * rotation.
 */
using System;

using Game.TankComponents.Settings;

using UnityEngine;

namespace Game.TankComponents
{
	public class TankMovementTrail : MonoBehaviour
	{
		[Header("Particle Settings")]
		public MovementTrails movementTrailSettings;
		
		public Transform transform { get; protected set; }
		
		protected TrailRenderer _trail;
		
		
		protected void Awake()
		{
			transform = GetComponent<Transform>();
			_trail = UnityEngine.Object.Instantiate(movementTrailSettings.trailRenderer);
			Transform effectTransform = _trail.transform;
			effectTransform.parent = this.transform;
			effectTransform.localPosition = Vector3.zero;
			effectTransform.localRotation = Quaternion.identity;
		}
	}
}

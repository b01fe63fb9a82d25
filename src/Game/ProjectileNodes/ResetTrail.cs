/*
 * Clears the assigned trail renderer when the projectile is created, which removes any points
 * already recorded before this life of the projectile.
 */
using UnityEngine;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Reset Trail")]
	public class ResetTrail : ProjectileNode
	{
		[Header("Attributes")]
		public TrailRenderer trail;
		
		// Overrides
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			return type == TankSpawnedItemEventListenerType.OnCreated;
		}

		public override void OnCreated()
		{
			base.OnCreated();
			trail.Clear();
		}
	}
}

/*
 * Plays the assigned particle system when the projectile is created and stops it when the
 * projectile is destroyed. These are the only two messages this node accepts.
 */
using UnityEngine;

namespace Game.ProjectileNodes
{
	[AddComponentMenu("Projectile Nodes/Reset Particle")]
	public class ResetParticle : ProjectileNode
	{
		[Header("Attributes")] 
		public ParticleSystem particle;
		
		// Overrides
		public override bool ReceivesMessageType(TankSpawnedItemEventListenerType type)
		{
			return type == TankSpawnedItemEventListenerType.OnCreated || type == TankSpawnedItemEventListenerType.OnDestroyed;
		}
		
		public override void OnCreated()
		{
			base.OnCreated();
			particle.Play();
		}

		public override void OnDestroyed()
		{
			base.OnDestroyed();
			particle.Stop();
		}
	}
}

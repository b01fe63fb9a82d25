/*
 * Deals periodic damage to each tank inside the volume and plays particle systems while the volume
 * is enabled. Like BuffVolume, every instance is collected into a static array when the network
 * world is created and ticked through UpdateDamageVolumes. Only the peer with local authority
 * applies damage, at most once per damageInterval seconds.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game
{
	public class DamageVolume : StaticTriggerableVolume
	{
		// Inspector Fields
		[Space]
		[Header("Damage Settings")]
		public int damageAmount;
		public float damageInterval;
		
		[Header("Particle Settings")]
		public ParticleSystem[] activeParticles;
		
		// Member Fields
		protected float _nextDamageTime;
		
		// Static Fields
		private static DamageVolume[] _damageVolumes;
		
		// Static Methods
		public static void OnNetworkWorldCreated()
		{
			_damageVolumes = FindObjectsOfType<DamageVolume>();
		}
		
		public static void OnNetworkWorldDestroyed()
		{
			_damageVolumes = null;
		}
		
		public static void UpdateDamageVolumes()
		{
			for(int b = 0; b < _damageVolumes.Length; b++)
				_damageVolumes[b].UpdateDamageVolume();
		}
		
		// Virtuals
		protected virtual TankPlayer.TankPlayerReference _damagingPlayer
		{
			// Subclasses override this to credit a player with the damage; here no player is
			// credited.
			get { return TankPlayer.TankPlayerReference.nullReference; }
		}
		
		// Member Methods
		protected void UpdateDamageVolume()
		{
			base.UpdateStaticTriggerableVolume();

			// Trigger bookkeeping in the base update runs on every peer, but damage is dealt only
			// where this object has local authority.
			if (!localAuthority)
				return;
			
			// _nextDamageTime starts at 0, so the first authoritative update damages at once. For
			// example, with an interval of 0.5 and a hit at t=3.0, the next hit comes at t≥3.5.
			if (Time.time >= _nextDamageTime)
			{
				// Damage All Touching Tanks
				for (int t = 0; t < _tankTrigger.tanks.Count; t++)
					_tankTrigger.tanks[t].Damage(_damagingPlayer, damageAmount);
				
				_nextDamageTime = Time.time + damageInterval;
			}
		}
		
		protected override void RefreshActiveState()
		{
			base.RefreshActiveState();
			
			bool activated;
			
			// This mirrors the base rule: with defaultEnabled set, the volume counts as live while
			// it is not active.
			if (defaultEnabled)
				activated = !active;
			else
				activated = active;
			
			for (int p = 0; p < activeParticles.Length; ++p)
			{
				if (activeParticles[p] != null)
				{
					if (activated)
						activeParticles[p].Play();
					else
						activeParticles[p].Stop();
				}
			}
		}
	}
}

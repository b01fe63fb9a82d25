/*
 * A destructible resource that pays resources and health to the damaging tank as its health falls,
 * and spawns drop pickups from the authoritative peer when destroyed. On the server, a static
 * random-active collection tracks resources. Its target active count is 75% of its totalObjects,
 * recalculated whenever a player is added or removed, through static handlers subscribed when the
 * tank game manager is created and removed when it is destroyed. When the collection activates a
 * resource, the resource shows itself and begins resetting; on destruction it hands itself back.
 * Whether it is destroyed is held entirely in its collider's enabled flag.
 */
using System.Collections.Generic;
using Game.TankComponents;
using UnityEngine;
using Utilities.Networking;

namespace Game
{
	[RequireComponent(typeof(Collider2D))]
	public class StaticResource : DestructibleStaticObject, IRandomActiveObjectCollectionItem<StaticResource>
	{
		// Inspector Fields
		[Header("Resource Drop Settings")]
		public ResourceDrop resourceDropPrefab;
		public HealthDrop healthDropPrefab;
		public SelectableAnimationCurve resourcesOverHealthPercentage;
		public SelectableAnimationCurve regenerationOverHealthPercentage;
		
		[Header("Effects Settings")]
		public MeshRenderer visualComponentRenderer;
		public Animation damagedAnimation;
		public MaterialSwap materialSwap;
		public AnimationEffect explosionAnimation;
		public ParticleSystem explosionParticle;
		public ParticleSystem[] beginDestroyParticles;
		
		// Member Fields
		protected Collider2D _collider;
		protected MaterialPropertyBlock _glowPropertyBlock;
		
		// Static Fields
		private static RandomActiveMonoBehaviourCollection<StaticResource> _activeStaticResourcesCollection;
		/// <summary>
		/// Clients never create the collection, so they report 0 rather than reading the null
		/// field.
		/// </summary>
		public static int targetStaticResourceCount
		{
			get { return (NetworkTransportManager.instance.isServer) ? _activeStaticResourcesCollection.targetActiveObjectCount : 0; }
		}
		
		// Constants
		public const float activePercentage = 0.75f;
		
		// Static Methods
		public static void OnTankGameManagerCreated()
		{
			// Only the server owns the collection; on clients it stays null while the player
			// events are still subscribed.
			if (NetworkTransportManager.instance.isServer)
				_activeStaticResourcesCollection = new RandomActiveMonoBehaviourCollection<StaticResource>();

			TankPlayer.onPlayerAdded += OnPlayerAdded;
			TankPlayer.onPlayerRemoved += OnPlayerRemoved;
		}

		public static void OnTankGameManagerDestroyed()
		{
			_activeStaticResourcesCollection = null;

			TankPlayer.onPlayerAdded -= OnPlayerAdded;
			TankPlayer.onPlayerRemoved -= OnPlayerRemoved;
		}
		
		private static void OnPlayerAdded(TankPlayer player)
		{
			RecalculateStaticResourceCount();
		}

		private static void OnPlayerRemoved(TankPlayer player)
		{
			RecalculateStaticResourceCount();
		}

		/// <summary>
		/// Player joins and leaves trigger this, but the result depends only on totalObjects.
		/// </summary>
		private static void RecalculateStaticResourceCount()
		{
			if (NetworkTransportManager.instance.isServer)
				_activeStaticResourcesCollection.targetActiveObjectCount = Mathf.RoundToInt(_activeStaticResourcesCollection.totalObjects*activePercentage);
		}
			
		// IRandomActiveObjectCollectionItem Implementation
		LinkedListNode<StaticResource> IRandomActiveObjectCollectionItem<StaticResource>.activeNode { get; set; }

		/// <summary>
		/// Called when the collection picks this resource; the GameObject is switched on first, and
		/// then BeginReset starts restoring it.
		/// </summary>
		void IRandomActiveObjectCollectionItem<StaticResource>.OnActivated()
		{
			gameObject.SetActive(true);
			BeginReset();
		}

		void IRandomActiveObjectCollectionItem<StaticResource>.OnDeactivated() { }
		
		// Virtuals
		public override Bounds bounds { get { return _collider.bounds; } }

		/// <summary>
		/// Setting destroyed disables the collider, so a destroyed resource stops taking 2D
		/// collisions and its bounds come from a disabled collider.
		/// </summary>
		public override bool destroyed
		{
			get { return !_collider.enabled; }
			protected set { _collider.enabled = !value; }
		}
		
		/// <summary>
		/// Resources report themselves destroyed at start and come back only through activation and
		/// BeginReset.
		/// </summary>
		public override bool destroyedOnStart { get { return true; } }
		
		// Unity Messages
		protected override void Awake()
		{
			base.Awake();
			
			// Find Components
			_collider = GetComponent<Collider2D>();
			
			// Property Blocks
			_glowPropertyBlock = new MaterialPropertyBlock();
		}
		
		// Virtual Methods
		public override void Damage(TankPlayer.TankPlayerReference player, int amount, bool predicted = true)
		{
			// An object already at zero health, confirmed or pending, pays out nothing more.
			if (_health <= 0 || _pendingHealth <= 0)
				return;
			
			// Do Resource Calculations First Because Damaging May Destroy
			if (amount <= 0)
				return;
			
			// Payout is the drop in curve value between health before and after the hit, using
			// pending health and truncating to int. For example, with maxHealth 100 and 80
			// pending, the fraction is 0.8. If the curve gives 12 there and 9 at 0.6 after 20
			// damage, the attacker gets 3 resources.
			float healthPercentage = _pendingHealth/(float)maxHealth;
			int oldResourceValue = (int)resourcesOverHealthPercentage.curve.Evaluate(healthPercentage);
			int oldRegenValue = (int)regenerationOverHealthPercentage.curve.Evaluate(healthPercentage);

			// Now, Damage
			base.Damage(player, amount, predicted);
			
			// Check What Changed
			if (localAuthority)
			{
				healthPercentage = _pendingHealth/(float)maxHealth;
				int newResourceValue = (int)resourcesOverHealthPercentage.curve.Evaluate(healthPercentage);
				int newRegenValue = (int)regenerationOverHealthPercentage.curve.Evaluate(healthPercentage);

				// Only positive differences are paid, so stretches of a curve that rise as health
				// falls give nothing.
				int resourceDifference = oldResourceValue - newResourceValue;
				int regenDifference = oldRegenValue - newRegenValue;
					
				// The damaging player may be null or may have no tank, in which case nothing is
				// paid.
				if (player != null)
				{
					if (player.tank != null)
					{
						if (resourceDifference > 0)
							player.tank.GiveResources(resourceDifference);

						if (regenDifference > 0)
							player.tank.GiveHealth(player, regenDifference, false);
					}
				}
			}
		}
		
		protected override void OnDamaged(TankPlayer.TankPlayerReference player)
		{
			base.OnDamaged(player);
			
			// Swap Material
			if (materialSwap != null)
				materialSwap.Swap();
			
			// Animate
			if (damagedAnimation != null)
			{
				// Stop before Play restarts the damage animation from its beginning even if it is
				// mid-playback.
				damagedAnimation.Stop();
				damagedAnimation.Play();
			}
		}
		
		protected override void OnBeginDestroy()
		{
			base.OnBeginDestroy();
			
			// Enable Explosion Animator If Needed
			if (explosionAnimation != null)
				explosionAnimation.gameObject.SetActive(true);
			
			// Play Particle Systems
			for (int c = 0; c < beginDestroyParticles.Length; ++c)
			{
				// Only particle systems whose own GameObject is active are restarted.
				if (beginDestroyParticles[c] != null && beginDestroyParticles[c].gameObject.activeSelf)
				{
					beginDestroyParticles[c].Stop();
					beginDestroyParticles[c].Play();
				}
			}
		}
		
		protected override void OnBeginReset()
		{
			base.OnBeginReset();
		}

		protected override void OnPendingDamageStateFinished(PendingDamageState state)
		{
			base.OnPendingDamageStateFinished(state);
		}

		/// <summary>
		/// The renderer is hidden as soon as pending health reaches zero, ahead of confirmed
		/// health.
		/// </summary>
		protected override void OnPendingHealthChanged()
		{
			base.OnPendingHealthChanged();
			
			// Toggle Renderer
			if (visualComponentRenderer != null)
				visualComponentRenderer.gameObject.SetActive(_pendingHealth > 0);
		}
		
		protected override void OnHealthChanged()
		{
			base.OnHealthChanged();

			// Glow follows confirmed health as 1 minus the health fraction: 0 at full health, 0.5
			// at half, 1 at zero.
			float healthPercentage = _health/(float)maxHealth;
			
			if (visualComponentRenderer != null)
			{
				// Update Renderer Glow
				visualComponentRenderer.GetPropertyBlock(_glowPropertyBlock);
				_glowPropertyBlock.SetFloat("_GlowAmount", 1.0f - healthPercentage);
				visualComponentRenderer.SetPropertyBlock(_glowPropertyBlock);
			}
		}

		/// <summary>
		/// Visual effects play on every peer, but drops are spawned and the collection is updated
		/// only with local authority.
		/// </summary>
		protected override void OnObjectDestroyed(TankPlayer.TankPlayerReference player)
		{
			base.OnObjectDestroyed(player);

			if (materialSwap != null)
				materialSwap.ResetToDefaultMaterial();
			
			// Animate
			if (explosionAnimation != null)
				explosionAnimation.Play();
			
			// Play Particles
			if (explosionParticle != null)
			{
				explosionParticle.Stop();
				explosionParticle.Play();
			}
			
			// Spawn Items From Server
			if (!localAuthority)
				return;
			
			// The curve values at zero health set the size of the resource and health drops.
			int resources = (int)resourcesOverHealthPercentage.curve.Evaluate(0f);
			int regen = (int)regenerationOverHealthPercentage.curve.Evaluate(0f);

			// Drop Resources & Health
			if (resourceDropPrefab != null && resources > 0)
			{
				ResourceDrop resourceDrop = NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer(resourceDropPrefab, null, transform.position) as ResourceDrop;
				resourceDrop.Drop(resources);
			}

			if (healthDropPrefab != null && regen > 0)
			{
				HealthDrop healthDrop = NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer(healthDropPrefab, null, transform.position) as HealthDrop;
				healthDrop.Drop(regen);
			}
			
			// Remove From Collection
			_activeStaticResourcesCollection.DeactivateObject(this);
		}
	}
}

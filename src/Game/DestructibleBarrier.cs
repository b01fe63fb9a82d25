/*
 * Destructible barriers count as destroyed while their collider is disabled, and they show one
 * mesh per damage stage. When health changes, OnHealthChanged maps the health fraction to an entry
 * of destructibleBarrierStates and swaps the mesh only when that entry changes. On destruction it
 * plays the explosion effects and, if respawnDelay is positive, schedules BeginReset. Spawn and
 * the delayed coroutine both reset through BeginReset, which runs only with local authority and
 * cancels any pending delayed reset.
 */
using System;
using System.Collections;
using Game.TankComponents;
using static Game.TankPlayer;
using UnityEngine;

namespace Game
{
	[Serializable]
	public class DestructibleBarrierState
	{
		public Mesh		mesh;
		
		public float	normalizedDamage;
	}
	
	[RequireComponent(typeof(Collider2D))]
	public class DestructibleBarrier : DestructibleStaticObject
	{
		[Header("Spawn Settings")]
		public bool					activeOnStart		= true;
		public float				respawnDelay;
		
		[Header("Effects Settings")]
		public DestructibleBarrierState[]			destructibleBarrierStates;
		public MaterialSwap			materialSwap;
		public AnimationEffect		explosionAnimation;
		public ParticleSystem		explosionParticle;

		protected Collider2D		_collider;
		protected MeshFilter		_meshFilter;
		protected int				_currentSelectedBarrierState;
		protected Coroutine			_delayedBeginResetCoroutine;
		
		public override Bounds	bounds { get { return _collider.bounds; } }
		/// <summary>
		/// Setting destroyed toggles the collider, so collisions stop while the barrier is down.
		/// </summary>
		public override bool	destroyed { get { return !_collider.enabled; } protected set { _collider.enabled = !value; } }
		public override bool	destroyedOnStart { get { return !activeOnStart; } }
		
		protected override void	Awake()
		{
			base.Awake();
			
			_collider	= GetComponent<Collider2D>();

			_meshFilter	= GetComponent<MeshFilter>();
		}
		
		public override void	BeginReset()
		{
			if (!localAuthority)
				return;
			
			base.BeginReset();

			// Cancels a pending delayed respawn so an early Spawn is not followed by a second
			// reset.
			if (_delayedBeginResetCoroutine != null)
			{
				CoroutineHelper.EndCoroutineOnInstance(_delayedBeginResetCoroutine);
				_delayedBeginResetCoroutine	= null;
			}
		}
		
		[TriggerableStaticObjectMethod("Spawn", 1)]
		public virtual float	Spawn(TankPlayerReference player)
		{
			BeginReset();
			
			return 0.0F;
		}
		
		protected override void	OnDamaged(TankPlayerReference player)
		{
			base.OnDamaged(player);
			materialSwap.Swap();
		}
		
		protected override void	OnBeginReset()
		{
			base.OnBeginReset();
		}
		
		protected override void OnHealthChanged()
		{
			base.OnHealthChanged();
			float p = (float)_health / (float)maxHealth;
			int i = GetCurrentSelectedBarrierState(p);

			// The mesh is swapped only when the stage changes, not on every health change.
			if (i != this._currentSelectedBarrierState)
			{
				this._currentSelectedBarrierState	= i;
				
				if (_meshFilter != null)
					_meshFilter.sharedMesh	= destructibleBarrierStates[i].mesh;
			}
		}
		
		protected override void OnObjectDestroyed(TankPlayerReference player)
		{
			base.OnObjectDestroyed(player);
			
			materialSwap.ResetToDefaultMaterial();
			if (explosionAnimation != null)
				explosionAnimation.Play();
			
			if (explosionParticle != null)
			{
				explosionParticle.Stop();
				explosionParticle.Play();
			}
			
			if (respawnDelay > 0.0F)
				_delayedBeginResetCoroutine	= CoroutineHelper.StartCoroutineOnInstance(DelayedBeginReset());
		}

		protected int	GetCurrentSelectedBarrierState(float healthPercentage)
		{
			int	barrierStateIndex;
			
			barrierStateIndex	= destructibleBarrierStates.Length - 1;
			
			// States are ordered by falling normalizedDamage; entry 0's threshold is never read.
			// E.g. thresholds (-, 0.66, 0.33): health 0.8 gives 0, 0.5 gives 1, and 0.2 gives the
			// last entry, 2.
			for (int i = 1; i < destructibleBarrierStates.Length; ++i)
			{
				if (healthPercentage > destructibleBarrierStates[i].normalizedDamage)
				{
					barrierStateIndex	= i - 1;
					break;
				}
			}

			return barrierStateIndex;
		}
		
		protected IEnumerator	DelayedBeginReset()
		{
			yield return new WaitForSeconds(respawnDelay);
			
			// Cleared before BeginReset so that call does not try to end this coroutine while it
			// is running.
			_delayedBeginResetCoroutine	= null;
			BeginReset();
		}
	}
}

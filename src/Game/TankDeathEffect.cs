/*
 * Pooled effect that restarts its sound and plays the explosion particles, then after duration
 * seconds stops them and returns itself to its recycler; with no particle system assigned it
 * returns at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	public class TankDeathEffect : Effect
	{
		public ParticleSystem explosion;
		public float duration;

		public AudioSource explosionSound;

		protected WaitForSeconds _deactivateDelay;

		protected override void Awake()
		{
			base.Awake();

			// Built once here, so changes to duration after Awake do not affect the wait.
			_deactivateDelay = new WaitForSeconds(duration);
		}

		public override void OnActivate()
		{
			base.OnActivate();

			if(explosion == null)
			{
				recycler.DeactivateObject(this);
				return;
			}
			
			if(explosionSound != null)
			{
				explosionSound.Stop();
				explosionSound.Play();
			}

			explosion.Play(true);

			StartCoroutine(DelayedDeactivate());
		}

		protected IEnumerator DelayedDeactivate()
		{
			yield return _deactivateDelay;

			explosion.Stop(true);
			recycler.DeactivateObject(this);
		}
	}
}

/*
 * Pooled effect that plays its particle system on activation and returns itself to its recycler
 * after the system's main duration; with no particle system it is returned at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	public class ParticleSystemEffect : Effect
	{
		protected ParticleSystem _particleSystem;
		protected WaitForSeconds _deactivateDelay;

		protected override void Awake()
		{
			base.Awake();

			_particleSystem = GetComponent<ParticleSystem>();

			if (_particleSystem != null)
			{
				// The wait is built once from the duration at Awake, so later changes to the
				// system's duration do not alter the delay.
				_deactivateDelay = new WaitForSeconds(_particleSystem.main.duration);
			}
		}

		public override void OnActivate()
		{
			base.OnActivate();

			if (_particleSystem != null)
			{
				_particleSystem.Play(true);

				StartCoroutine(DelayedDeactivate());
			}
			else
			{
				recycler.DeactivateObject(this);
			}
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();

			if (_particleSystem != null)
			{
				_particleSystem.Stop(true);
			}
		}

		protected IEnumerator DelayedDeactivate()
		{
			yield return _deactivateDelay;

			recycler.DeactivateObject(this);
		}
	}
}

/*
 * Shakes a tree whenever a 2D trigger contact begins by restarting its shake animation, particles
 * and audio. A coroutine updates the shader transform each frame while the animation plays. The
 * Animation component stays disabled outside a shake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	public class Tree : MonoBehaviour
	{
		// Inspector Fields
		public Animation shakeAnimation;
		public ParticleSystem[] shakeParticles;
		public AudioSource shakeAudioEffect;
		public ShaderTransform shaderTransform;
		
		// Unity Messages
		protected void Awake()
		{
			if (shakeAnimation != null)
				shakeAnimation.enabled = false;
		}
		
		protected void OnTriggerEnter2D()
		{
			if (shakeAnimation != null)
			{
				// Trigger Shake
				shakeAnimation.enabled = true;

				// Stopping earlier coroutines leaves one DoShake driving the matrix, and a new
				// contact mid-shake restarts the shake from the start.
				StopAllCoroutines();
				shakeAnimation.Stop();
				shakeAnimation.Play();

				StartCoroutine(DoShake());
			}
			
			// Trigger Particles
			for (int p = 0; p < shakeParticles.Length; ++p)
			{
				if (shakeParticles[p] != null && shakeParticles[p].gameObject.activeSelf)
				{
					// StopEmitting lets existing particles finish while emission restarts.
					shakeParticles[p].Stop(true, ParticleSystemStopBehavior.StopEmitting);
					shakeParticles[p].Play(true);
				}
			}
			
			// Trigger Audio
			if (shakeAudioEffect != null)
			{
				shakeAudioEffect.Stop();
				shakeAudioEffect.Play();
			}
		}

		protected IEnumerator DoShake()
		{
			while (shakeAnimation.isPlaying)
			{
				shaderTransform.UpdateMatrix();
				// Yielding 0 resumes on the next frame.
				yield return 0;
			}
			
			// Once the animation ends, the matrix is cleared and the Animation component is
			// disabled again.
			shaderTransform.ClearMatrix();

			shakeAnimation.enabled = false;
		}
	}
}

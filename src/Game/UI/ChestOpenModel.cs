using System;
using System.Collections;
using UnityEngine;

namespace Game.UI
{
	/// <summary>
	/// The chest shown by the opening sequence: opening it starts every lid, particle and sound, and
	/// the callback runs once the lids have had openDuration seconds to open.
	/// </summary>
	public class ChestOpenModel : MonoBehaviour
	{
		public ChestOpenModelLid[] lids;
		public ParticleSystem[] openParticles;
		public AudioSource openAudioSource;
		public float openDuration;

		public void Open(Action onOpened)
		{
			for (int l = 0; l < lids.Length; ++l)
			{
				lids[l].Open();
			}
			for (int p = 0; p < openParticles.Length; ++p)
			{
				openParticles[p].Play();
			}
			if (openAudioSource != null)
			{
				openAudioSource.Play();
			}

			StartCoroutine(DelayedOpened(onOpened));
		}

		protected IEnumerator DelayedOpened(Action onOpened)
		{
			yield return new WaitForSeconds(openDuration);

			if (onOpened != null)
			{
				onOpened();
			}
		}
	}
}

using System.Collections;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// Plays its sound once and returns to the pool when the sound ends.
	/// </summary>
	[RequireComponent(typeof(AudioSource))]
	public class AudioEffect : Effect
	{
		protected AudioSource _audioSource;

		protected override void Awake()
		{
			base.Awake();

			_audioSource = GetComponent<AudioSource>();
		}

		public override void OnActivate()
		{
			base.OnActivate();

			_audioSource.Play();
			StartCoroutine(DelayedDeactivate());
		}

		public override void OnDeactivate()
		{
			base.OnDeactivate();

			_audioSource.Stop();
		}

		protected IEnumerator DelayedDeactivate()
		{
			yield return null;

			while (_audioSource.isPlaying)
			{
				yield return null;
			}

			recycler.DeactivateObject(this);
		}
	}
}

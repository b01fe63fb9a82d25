/*
 * Plays a one-shot animation: the object starts hidden, Play shows it and restarts the clip, and a
 * coroutine hides it again after one clip length.
 */
using UnityEngine;

public class AnimationEffect : MonoBehaviour
{
	public Animation animation;

	protected void Awake()
	{
		gameObject.SetActive(false);
	}

	public void Play()
	{
		gameObject.SetActive(true);
		// Cancels an earlier pending hide so a replay isn't cut short.
		StopAllCoroutines();
		animation.Stop();
		animation.Play();
		StartCoroutine(DelayedDeactivate());
	}

	protected System.Collections.IEnumerator DelayedDeactivate()
	{
		yield return new WaitForSeconds(animation.clip.length);
		animation.Stop();
		gameObject.SetActive(false);
	}
}

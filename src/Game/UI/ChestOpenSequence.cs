/*
 * Plays the chest part of the reveal. Show spawns the chest's open model under chestModelParent,
 * turned 180° about Y, restarts the Animation component and schedules the impact sound. After
 * openDelay it calls the model's Open with the callback ChestOpenMenu uses to reveal the cards.
 * Hide destroys that model, so Show must run first.
 */
using UnityEngine;
using System;
using System.Collections;
using Game.Drops;

namespace Game.UI
{
	public class ChestOpenSequence : MonoBehaviour
	{
		public Transform chestModelParent;
		public AudioSource impactAudioSource;
		
		public float openDelay = 1.5f;
		public float impactDelay;
		
		protected Animation _animation;
		protected ChestOpenModel _chestModel;
		
		protected void Awake()
		{
			_animation = GetComponent<Animation>();
			gameObject.SetActive(false);
		}
		
		public void Show(Chest chest, System.Action callback)
		{
			_chestModel = GameObject.Instantiate(chest.openModel);
			Transform chestTransform = _chestModel.transform;
			chestTransform.SetParent(chestModelParent, false);
			chestTransform.localPosition = Vector3.zero;
			chestTransform.localEulerAngles = new Vector3(0f, 180f, 0f);
			
			// Stopping first makes Play restart from the beginning if a previous run is still
			// playing.
			_animation.Stop();
			_animation.Play();
			
			impactAudioSource.PlayDelayed(impactDelay);
			
			StartCoroutine(DelayedFinishSequence(callback));
		}
		
		public void Hide()
		{
			Destroy(_chestModel.gameObject);
		}
		
		protected IEnumerator DelayedFinishSequence(Action callback)
		{
			yield return new WaitForSeconds(openDelay);
			_chestModel.Open(callback);
		}
	}
}

/*
 * Tutorial step that asks a spawn point for an AI controller, either at once or after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	[AddComponentMenu("Tutorial/Spawn AI Tank Trigger")]
	public class TutorialTriggerSpawnAITank : TutorialTrigger
	{
		// Inspector Fields
		public AISpawnPoint spawnPoint;

		public float delay;
		
		// Virtual Methods
		protected override void Trigger()
		{
			// A delay of zero or less requests the controller at once. Otherwise a coroutine waits
			// in scaled time; for example, a delay of 2 waits two seconds.
			if (delay <= 0f)
				spawnPoint.RequestController();
			else
				StartCoroutine(DelayedRequestController());
		}

		protected IEnumerator DelayedRequestController()
		{
			yield return new WaitForSeconds(delay);

			spawnPoint.RequestController();
		}
	}
}

/*
 * Tutorial step that orders a spawn point's AI controller to move to the target transform's
 * position.
 */
using UnityEngine;

namespace Game
{
	[AddComponentMenu("Tutorial/Set AI Tank Move Point Trigger")]
	public class TutorialTriggerSetAITankTarget : TutorialTrigger
	{
		// Inspector Fields
		public AISpawnPoint spawnPoint;
		public Transform target;
		
		// Virtual Methods
		protected override void Trigger()
		{
			spawnPoint.controller.MoveToPoint(target.position);
		}
	}
}

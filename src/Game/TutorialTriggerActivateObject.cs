/*
 * Tutorial step that activates or deactivates its target, chosen by the activated flag, without
 * crediting any player.
 */
using UnityEngine;

namespace Game
{
	[AddComponentMenu("Tutorial/Activate Object Trigger")]
	public class TutorialTriggerActivateObject : TutorialTrigger
	{
		public StaticActivateableObject target;
		public bool activated;

		// Virtual Methods
		protected override void Trigger()
		{
			if (activated)
				target.Activate(TankPlayer.TankPlayerReference.nullReference);
			else
				target.Deactivate(TankPlayer.TankPlayerReference.nullReference);
		}
	}
}

/*
 * Tutorial step that requests a tutorial chest and, once it arrives through the callback, drops it
 * from the local player at this trigger's position.
 */
using UnityEngine;
using Game.Drops;
using Game.TankComponents.Progression;

namespace Game
{
	[AddComponentMenu("Tutorial/Drop Chest")]
	public class TutorialTriggerDropChest : TutorialTrigger
	{
		// Virtual Methods
		protected override void Trigger()
		{
			SocialUserTankUpgradeProgressCollection.GiveTutorialChest(OnChestGiven);
		}
		
		// Member Methods
		protected void OnChestGiven(Chest chest)
		{
			TankPlayerController.localPlayerController.player.DropChest(chest, transform.position);
		}
	}
}

using UnityEngine;

namespace Game.UI
{
	/// <summary>Tutorial trigger that sets a <see cref="AISpawnPoint"/>'s AI movement area.</summary>
	[AddComponentMenu("Tutorial/Set AI Tank Move Volume Trigger")]
	public class TutorialTriggerSetAITankMoveVolume : TutorialTrigger
	{
		/// <summary>AI spawn point to target movement volume.</summary>
		public AISpawnPoint spawnPoint;
		/// <summary>
		/// Position is in this trigger's local space, while size is used as given, unscaled and
		/// unrotated.
		/// </summary>
		public Rect volume;

		/// <summary>Set the <see cref="spawnPoint"/>'s movement volume.</summary>
		protected override void Trigger()
		{
			// Only the rect origin is moved into world space. The controller must already exist
			// when the trigger fires.
			spawnPoint.controller.MoveInVolume(new Rect(transform.TransformPoint(volume.position), volume.size));
		}
	}
}

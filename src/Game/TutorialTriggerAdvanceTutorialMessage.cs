/*
 * Tutorial step that advances the tutorial to its next instance message when it fires.
 */
using UnityEngine;

namespace Game
{
	[AddComponentMenu("Tutorial/Advance Tutorial Message")]
	public class TutorialTriggerAdvanceTutorialMessage : TutorialTrigger
	{
		// Virtual Methods
		protected override void Trigger()
		{
			Game.UI.Tutorial.Tutorial.AdvanceInstanceMessage();
		}
	}
}

/*
 * Abstract base for switches that drive triggerable objects through two listener lists. Switching
 * on untriggers the off listeners and then triggers the on listeners, and switching off does the
 * reverse. The on flag makes a repeated switch in the same direction do nothing. Listener methods
 * are cached when the object is activated.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game
{
	public abstract class Trigger : NetworkWorldStaticMonoBehaviour
	{
		// Inspector Fields
		[Header ("Trigger Settings")]
		public TriggerableStaticObjectReference[] switchOnListeners;
		public TriggerableStaticObjectReference[] switchOffListeners;
		
		// Properties
		public bool on { get; protected set; }

		// Virtual Methods
		protected override void OnActivated()
		{
			base.OnActivated();
			
			// Find Switch Reference Listener Methods
			for (int l = 0; l < switchOnListeners.Length; ++l)
				switchOnListeners[l].CacheTriggerMethod();
				
			for (int l = 0; l < switchOffListeners.Length; ++l)
				switchOffListeners[l].CacheTriggerMethod();
		}

		protected virtual void SwitchOn(TankPlayer.TankPlayerReference player)
		{
			// Repeated SwitchOn calls are ignored until SwitchOff runs.
			if (on)
				return;
			
			on = true;
			
			// Untrigger Off References
			for (int l = 0; l < switchOffListeners.Length; ++l)
				switchOffListeners[l].UnTrigger(player, true);

			// Trigger On References
			for (int l = 0; l < switchOnListeners.Length; ++l)
				switchOnListeners[l].Trigger(player, true);
		}

		protected virtual void SwitchOff(TankPlayer.TankPlayerReference player)
		{
			if (!on)
				return;
			
			on = false;

			// Untrigger On References
			for (int l = 0; l < switchOnListeners.Length; ++l)
				switchOnListeners[l].UnTrigger(player, false);
			
			// Trigger Off References
			for (int l = 0; l < switchOffListeners.Length; ++l)
				switchOffListeners[l].Trigger(player, false);
		}
	}
}

/*
 * Inspector-serialized link from a switch to one method on a triggerable object, chosen by method
 * id, along with progress indicators to update. The delegate is looked up and cached, and the
 * lookup is retried at trigger time while it is still missing.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game
{
	[System.Serializable]
	public class TriggerableStaticObjectReference
	{
		// Inspector Fields
		[SerializeField]
		protected TriggerableStaticObject _triggerableObject;
		
		[SerializeField]
		protected int _methodId;
		
		[SerializeField]
		protected TriggerableStaticObjectProgressIndicator[] _progressIndicators;
		
		// Member Fields
		protected TriggerableStaticObject.Trigger _triggerMethod;
		
		// Methods
		public void CacheTriggerMethod()
		{
			if (_triggerableObject != null)
				_triggerMethod = _triggerableObject.GetTriggerMethod(_methodId);
		}
		
		public void Trigger(TankPlayer.TankPlayerReference player, bool on)
		{
			// This retry covers a reference that was not cached at activation; with no object or
			// no method for the id, nothing happens.
			if (_triggerMethod == null)
				CacheTriggerMethod();
			
			if (_triggerMethod != null)
			{
				// The triggered method returns a duration that goes to every indicator; for
				// example, a return of 3 sends 3 to each one.
				float duration = _triggerMethod(player);
				
				for (int i = 0; i < _progressIndicators.Length; ++i)
					_progressIndicators[i].Trigger(on, duration);
			}
		}

		public void UnTrigger(TankPlayer.TankPlayerReference player, bool on)
		{
			// Untriggering never calls the target method; it only passes a zero duration to the
			// indicators.
			for (int i = 0; i < _progressIndicators.Length; ++i)
				_progressIndicators[i].Trigger(on, 0);
		}
	}
}

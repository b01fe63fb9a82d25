/*
 * Abstract component that shows a trigger's progress, given whether it switched on and the
 * duration returned by the triggered method.
 */
using Utilities.Networking;
using UnityEngine;

namespace Game
{
	public abstract class TriggerableStaticObjectProgressIndicator : MonoBehaviour
	{
		// Implementation Methods
		public abstract void Trigger(bool on, float duration);
	}
}

/*
 * Whenever the referenced event fires, writes the current value of one int provider into another.
 */
using UnityEngine;

namespace UIDesigner
{
	[AddComponentMenu("UI Designer/Attachments/Int Setter Event")]
	public class IntSetterEventAttachment : MonoBehaviour
	{
		[SerializeField] private EventReference _event;
		[SerializeField] private IntProviderReference _target;
		[SerializeField] private IntProviderReference _value;

		protected void Awake()
		{
			// Subscribed for the component's lifetime; OnDestroy removes it.
			_event.AddListener(OnEvent);
		}

		protected void OnDestroy()
		{
			_event.RemoveListener(OnEvent);
		}

		protected void OnEvent()
		{
			_target.SetValue(_value.value);
		}
	}
}

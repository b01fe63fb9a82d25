/*
 * Base for components that push an int provider's value into a sibling component, refreshing
 * either on a configured event or on provider changes.
 */
using UnityEngine;

namespace UIDesigner
{
	public abstract class IntProviderValueSetterAttachment<T> : MonoBehaviour where T : MonoBehaviour
	{
		[SerializeField] protected IntProviderReference _provider;
		[SerializeField] protected EventReference _updateEvent;

		protected T _attachedComponent;
		protected Event _event;

		protected abstract void OnValueChanged();

		protected void Awake()
		{
			_attachedComponent = GetComponent<T>();
			_event = _updateEvent.value;
			
			// When the event reference resolves, the event alone drives refreshes and provider
			// changes are not subscribed.
			if (_event != null)
			{
				_event.listeners += OnValueChanged;
			}
			else
			{
				_provider.AddValueChangedListener(OnValueChanged, true);
			}
		}

		protected void OnDestroy()
		{
			if (_event != null)
			{
				_event.listeners -= OnValueChanged;
			}
			else
			{
				_provider.RemoveValueChangedListener(OnValueChanged);
			}
		}
	}
}

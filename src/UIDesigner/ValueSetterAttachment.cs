/*
 * Generic base that reapplies a variable reference's value to a sibling component, triggered by an
 * optional event or otherwise by the reference's own change notifications.
 */
using UnityEngine;

namespace UIDesigner
{
	public abstract class ValueSetterAttachment<T, U> : MonoBehaviour where T : MonoBehaviour where U : VariableReference
	{
		[SerializeField] protected U _value;
		[SerializeField] protected EventReference _updateEvent;

		protected T _attachedComponent;
		protected Event _event;

		protected abstract void OnValueChanged();

		/// <summary>
		/// Overrides must call base, or the component and the subscription are never set up.
		/// </summary>
		protected virtual void Awake()
		{
			_attachedComponent = GetComponent<T>();
			_event = _updateEvent.value;
			
			if (_event != null)
			{
				_event.listeners += OnValueChanged;
			}
			else
			{
				_value.AddValueChangeListener(OnValueChanged, true);
			}
		}

		protected virtual void OnDestroy()
		{
			if (_event != null)
			{
				_event.listeners -= OnValueChanged;
			}
			else
			{
				_value.RemoveValueChangeListener(OnValueChanged);
			}
		}
	}
}

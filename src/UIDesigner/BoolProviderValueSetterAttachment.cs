/*
 * Base for components that refresh a sibling component of type T from a bool source. In Awake it
 * subscribes the abstract OnValueChanged either to an event, if the update event reference
 * resolves, or to the bool provider. OnDestroy removes the same subscription.
 */
using UnityEngine;
using Utilities.Extensions;

namespace UIDesigner
{
    public abstract class BoolProviderValueSetterAttachment<T> : MonoBehaviour where T : Component
    {
        [SerializeField]
        protected BoolProviderReference _provider;
        [SerializeField]
        protected EventReference _updateEvent;
        protected T _attachedComponent;
        protected Event _event;

        protected abstract void OnValueChanged();

        protected void Awake()
        {
            _attachedComponent = GetComponent<T>();
            // When the event resolves, the provider is not listened to at all and updates come
            // only when the event is sent.
            _event = _updateEvent.value;

            if (_event != null)
            {
                _event.listeners += OnValueChanged;
            }
            else
            {
                // The second argument is passed as true; its effect lies in the provider
                // reference.
                _provider.AddValueChangedListener(OnValueChanged, true);
            }
        }

        protected void OnDestroy()
        {
            // This check matches the choice made in Awake, because the event reference caches its
            // result, so the listener is removed from the same source it was added to.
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

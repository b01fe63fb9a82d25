/*
 * Makes the attached Selectable interactable or not according to a bool provider, re-evaluated on
 * each change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UIDesigner
{
    [AddComponentMenu("UI Designer/Attachments/Set Selectable Interactable")]
    public class SetSelectableInteractableAttachment : MonoBehaviour
    {
        [SerializeField] private BoolProviderReference _value;
        [SerializeField] private bool _inverse;

        private Selectable _selectable;

        protected void Awake()
        {
            // Any Selectable, such as a Button or Toggle, on the same GameObject.
            _selectable = GetComponent<Selectable>();
            _value.AddValueChangedListener(OnValueChanged, true);
        }

        protected void OnDestroy()
        {
            _value.RemoveValueChangedListener(OnValueChanged);
        }

        protected void OnValueChanged()
        {
            // Value true with _inverse off, or false with _inverse on, enables interaction.
            _selectable.interactable = _value.value != _inverse;
        }
    }
}

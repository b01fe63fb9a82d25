/*
 * Sends an event when the button is clicked, optionally gated by a bool condition.
 */
using UnityEngine;

namespace UIDesigner
{
    [AddComponentMenu("UI Designer/Attachments/Event Button")]
    public class ButtonClickEventAttachment : ButtonClickAttachment
    {
        [SerializeField]
        private EventReference _event;
        [SerializeField]
        protected BoolProviderReference _condition;
        [SerializeField]
        protected bool _inverseCondition;
        protected override void OnClick()
        {
            // With no condition defined it always sends. When defined, it sends if the value
            // differs from the inverse flag: with inverse false it sends on true, with inverse
            // true it sends on false.
            if (!_condition.defined || _condition.value != _inverseCondition)
            {
                _event.Send();
            }
        }
    }
}

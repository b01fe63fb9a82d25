/*
 * Sets the attached CanvasGroup's alpha to _trueAlpha or _falseAlpha according to the bool
 * provider each time the base class calls OnValueChanged.
 */
using UnityEngine;

namespace UIDesigner
{
    [AddComponentMenu("UI Designer/Attachments/Canvas Group Alpha Switcher Toggle")]
    public class CanvasGroupAlphaSwitcherBoolAttachment : BoolProviderValueSetterAttachment<CanvasGroup>
    {
        [SerializeField] private float _trueAlpha;
        [SerializeField] private float _falseAlpha;
        
        protected override void OnValueChanged()
        {
            _attachedComponent.alpha = _provider.value ? _trueAlpha : _falseAlpha;
        }
    }
}

/*
 * Swaps the attached Image's sprite between _trueSprite and _falseSprite according to the bool
 * provider whenever the base class calls OnValueChanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UIDesigner
{
    [AddComponentMenu("UI Designer/Attachments/Image Sprite Switcher Toggle")]
    public class ImageSpriteSwitcherBoolAttachment : BoolProviderValueSetterAttachment<Image>
    {
        [SerializeField] private Sprite _trueSprite;
		[SerializeField] private Sprite _falseSprite;
        
        protected override void OnValueChanged()
        {
            _attachedComponent.sprite = _provider.value ? _trueSprite : _falseSprite;
        }
    }
}

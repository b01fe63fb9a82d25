/*
 * Picks the attached Image's sprite from an array indexed by an int provider.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UIDesigner
{
    [AddComponentMenu("UI Designer/Attachments/Image Sprite Switcher List")]
    public class ImageSpriteSwitcherIntAttachment : IntProviderValueSetterAttachment<Image>
    {
        [SerializeField] private Sprite[] _sprites;
        
        protected override void OnValueChanged()
        {
            // Out-of-range indices clamp to the ends: with four sprites, 9 shows the last one.
            _attachedComponent.sprite = _sprites[Mathf.Clamp(_provider.value, 0, _sprites.Length - 1)];
        }
    }
}

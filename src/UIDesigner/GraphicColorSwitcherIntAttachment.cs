/*
 * Picks the attached Graphic's color from an array indexed by an int provider.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UIDesigner
{
    [AddComponentMenu("UI Designer/Attachments/Image Color Switcher List")]
    public class GraphicColorSwitcherIntAttachment : IntProviderValueSetterAttachment<Graphic>
    {
        [SerializeField] private Color[] _colors;
        
        protected override void OnValueChanged()
        {
            // The index is clamped, so with three colors 7 selects the last and -2 the first.
            _attachedComponent.color = _colors[Mathf.Clamp(_provider.value, 0, _colors.Length - 1)];
        }
    }
}

/*
 * Tints the attached Graphic with _trueColor or _falseColor according to the bool provider
 * whenever the base class calls OnValueChanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UIDesigner
{
	[AddComponentMenu("UI Designer/Attachments/Graphic Color Switcher Toggle")]
	public class GraphicColorSwitcherBoolAttachment : BoolProviderValueSetterAttachment<Graphic>
	{
		[SerializeField] private Color _trueColor;
		[SerializeField] private Color _falseColor;

		protected override void OnValueChanged()
		{
			_attachedComponent.color = _provider.value ? _trueColor : _falseColor;
		}
	}
}

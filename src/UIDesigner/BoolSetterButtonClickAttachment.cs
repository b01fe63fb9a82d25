/*
 * On button click, copies one bool provider's current value into another, optionally gated by a
 * third bool.
 */
using UnityEngine;

namespace UIDesigner
{
	[AddComponentMenu("UI Designer/Attachments/Bool Setter Button")]
	public class BoolSetterButtonClickAttachment : ButtonClickAttachment
	{
		[SerializeField] private BoolProviderReference _target;
		[SerializeField] private BoolProviderReference _value;
		
		[SerializeField] protected BoolProviderReference _condition;
		[SerializeField] protected bool _inverseCondition;

		protected override void OnClick()
		{
			// An undefined condition never blocks; otherwise the action runs when the condition is
			// true, or when it is false with _inverseCondition set.
			bool shouldPerformAction = !_condition.defined || _condition.value != _inverseCondition;
			
			if (shouldPerformAction)
			{
				_target.SetValue(_value.value);
			}
		}
	}
}

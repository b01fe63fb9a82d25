/*
 * On button click, copies one int provider's value into another, unless a defined bool condition
 * blocks it.
 */
using UnityEngine;

namespace UIDesigner
{
	[AddComponentMenu("UI Designer/Attachments/Int Setter Button")]
	public class IntSetterButtonClickAttachment : ButtonClickAttachment
	{
		[SerializeField] private IntProviderReference _target;
		[SerializeField] private IntProviderReference _value;
		
		[SerializeField] protected BoolProviderReference _condition;
		[SerializeField] protected bool _inverseCondition;

		protected override void OnClick()
		{
			// Runs when no condition is set, or when the condition's value differs from
			// _inverseCondition.
			bool shouldPerformAction = !_condition.defined || _condition.value != _inverseCondition;
			
			if (shouldPerformAction)
			{
				_target.SetValue(_value.value);
			}
		}
	}
}

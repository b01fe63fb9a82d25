/*
 * Wraps a bool variable reference as a bool provider. Value reads and SetValue calls go to the
 * reference, and the reference's change events are relayed to this provider's listeners.
 */
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A provider that returns a bool variable's value.
	/// </summary>
	[AddComponentMenu("UI Designer/Providers/Bool/Bool Variable")]
	public class BoolVariableProvider : BoolProvider
	{
		[SerializeField]
		protected BoolVariableReference _variable;

		public override bool value
		{
			get
			{
				return _variable.value;
			}
		}

		protected void Awake()
		{
			// With the default execute flag, registering initializes the reference and fires
			// OnValueChanged immediately.
			_variable.AddValueChangeListener(OnValueChanged);
		}

		protected void OnDestroy()
		{
			_variable.RemoveValueChangeListener(OnValueChanged);
		}

		public override void SetValue(bool value)
		{
			_variable.SetValue(value);
		}
	}
}

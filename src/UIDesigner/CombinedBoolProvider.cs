/*
 * Combines two bool providers with AND or OR, each optionally inverted, and announces the combined
 * result only when it changes.
 */
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// Value provider that combines multiple bool reference using '&&' or '||'
	/// </summary>
	[AddComponentMenu("UI Designer/Providers/Bool/Combined Bool")]
	public class CombinedBoolProvider : BoolProvider
	{
		public override bool value
		{
			get
			{
				// Each `x != inverse` term passes x through when inverse is false and negates it
				// when true; And with ref0 true and ref1 true but _inverseBoolReference1 set gives
				// true && false = false.
				if (_combinationType == BoolCombinationType.And)
				{
					return _boolReference0.value != _inverseBoolReference0 && _boolReference1.value != _inverseBoolReference1;
				}
				
				// Any combination type other than And is evaluated as Or.
				return _boolReference0.value != _inverseBoolReference0 || _boolReference1.value != _inverseBoolReference1;
			}
		}

		[SerializeField] private BoolProviderReference _boolReference0;
		[SerializeField] private bool _inverseBoolReference0;
		[SerializeField] private BoolProviderReference _boolReference1;
		[SerializeField] private bool _inverseBoolReference1;
		[SerializeField] private BoolCombinationType _combinationType;

		/// <summary>
		/// Only used to detect changes; the value getter always recomputes from the references.
		/// </summary>
		private bool _value;

		protected void Awake()
		{
			_boolReference0.AddValueChangedListener(OnBoolValueChanged, false);
			_boolReference1.AddValueChangedListener(OnBoolValueChanged, true);
		}

		protected void OnDestroy()
		{
			_boolReference0.RemoveValueChangedListener(OnBoolValueChanged);
			_boolReference1.RemoveValueChangedListener(OnBoolValueChanged);
		}

		public override void SetValue(bool value)
		{

		}

		protected void OnBoolValueChanged()
		{
			bool newValue = value;

			if (newValue != _value)
			{
				_value = newValue;
				OnValueChanged();
			}
		}
	}
}

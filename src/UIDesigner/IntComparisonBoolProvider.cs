/*
 * Compares two int providers with a configurable operator and exposes the outcome as a read-only
 * bool, notifying listeners only when the outcome flips.
 */
using System;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// Value provider that compares two int references
	/// </summary>
	[AddComponentMenu("UI Designer/Providers/Bool/Int Comparison")]
	public class IntComparisonBoolProvider : BoolProvider
	{
		public override bool value
		{
			get
			{
				// Reference 0 is always the left operand: LessThan with 2 and 5 gives 2 < 5 =
				// true, while GreaterThan gives false.
				switch (_comparisonType)
				{
					case IntComparisonType.NotEqual:
						return _intReference0.value != _intReference1.value;
					case IntComparisonType.Equal:
						return _intReference0.value == _intReference1.value;
					case IntComparisonType.LessThan:
						return _intReference0.value < _intReference1.value;
					case IntComparisonType.GreaterThan:
						return _intReference0.value > _intReference1.value;
					case IntComparisonType.LessThanOrEqualTo:
						return _intReference0.value <= _intReference1.value;
					case IntComparisonType.GreaterThanOrEqualTo:
						return _intReference0.value >= _intReference1.value;
					// An unrecognised comparison type yields false.
					default:
						return false;
				}
			}
		}

		[SerializeField] private IntProviderReference _intReference0;
		[SerializeField] private IntProviderReference _intReference1;
		[SerializeField] private IntComparisonType _comparisonType;

		/// <summary>
		/// Last announced outcome, starting false; the getter never reads it, and only the change
		/// check uses it.
		/// </summary>
		private bool _value;

		protected void Awake()
		{
			_intReference0.AddValueChangedListener(OnIntValueChanged, false);
			_intReference1.AddValueChangedListener(OnIntValueChanged, true);
		}

		protected void OnDestroy()
		{
			_intReference0.RemoveValueChangedListener(OnIntValueChanged);
			_intReference1.RemoveValueChangedListener(OnIntValueChanged);
		}

		/// <summary>
		/// Empty, so writes from outside have no effect on the comparison.
		/// </summary>
		public override void SetValue(bool value)
		{

		}

		protected void OnIntValueChanged()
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

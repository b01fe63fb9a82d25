/*
 * Exposes a read-only bool that reports whether two bool providers match or differ. It is
 * recomputed whenever either one changes and announced only when the result flips.
 */
using System;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// Value provider that compares two bool references
	/// </summary>
	[AddComponentMenu("UI Designer/Providers/Bool/Bool Comparison")]
	public class BoolComparisonBoolProvider : BoolProvider
	{
		public override bool value
		{
			get { return _value; }
		}

		[SerializeField] protected BoolProviderReference _boolReference0;
		[SerializeField] protected BoolProviderReference _boolReference1;
		[SerializeField] protected bool _changeOnEqual;

		/// <summary>
		/// Last computed result, starting false; OnBoolValueChanged compares against it so
		/// listeners hear only real flips.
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

		/// <summary>
		/// Empty, so outside writes leave the comparison result untouched.
		/// </summary>
		public override void SetValue(bool value)
		{

		}

		protected void OnBoolValueChanged()
		{
			// With _changeOnEqual on, matching inputs give true; with it off, differing inputs
			// give true, so true and false then give true.
			bool newValue = _changeOnEqual ? _boolReference0.value == _boolReference1.value : _boolReference0.value != _boolReference1.value;

			if (newValue != _value)
			{
				_value = newValue;
				OnValueChanged();
			}
		}
	}
}

using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A provider that returns a bool determining if the current time is less than a set variable's value.
	/// </summary>
	[AddComponentMenu("UI Designer/Providers/Bool/Current Time Comparison")]
	public class CurrentTimeComparisonBoolProvider : BoolProvider
	{
		[SerializeField]
		private DateTimeVariableReference _dateTimeReference;

		/// <summary>
		/// Last result sent to listeners, used to spot the moment the deadline passes.
		/// </summary>
		private bool _value;

		public override bool value
		{
			get
			{
				// True while the deadline is still in the future.
				return System.DateTime.UtcNow < _dateTimeReference.value;
			}
		}

		/// <summary>
		/// Time moves without any event, so the result is polled every frame and only a flip is
		/// reported.
		/// </summary>
		protected void Update()
		{
			var newValue = value;

			if (newValue != _value)
			{
				_value = newValue;

				OnValueChanged();
			}
		}

		/// <summary>
		/// The result depends only on the clock and the deadline, so set values are ignored.
		/// </summary>
		public override void SetValue(bool value)
		{
		}
	}
}

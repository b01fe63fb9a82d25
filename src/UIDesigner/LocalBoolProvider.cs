using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A provider that returns a bool based on the value hard-coded in this provider.
	/// </summary>
	[AddComponentMenu("UI Designer/Providers/Bool/Local Bool")]
	public class LocalBoolProvider : BoolProvider
	{
		[SerializeField]
		private bool _boolValue;

		public override bool value
		{
			get
			{
				return _boolValue;
			}
		}

		public override void SetValue(bool value)
		{
			// Listeners are notified only when the value actually changes.
			if (_boolValue == value)
			{
				return;
			}

			_boolValue = value;
			OnValueChanged();
		}
	}
}

using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A provider that returns a int based on the value hard-coded in this provider.
	/// </summary>
	[AddComponentMenu("UI Designer/Providers/Int/Local Int")]
	public class LocalIntProvider : IntProvider
	{
		[SerializeField]
		private int _intValue;

		public override int value
		{
			get
			{
				return _intValue;
			}
		}

		public override void SetValue(int value)
		{
			// Listeners are notified only when the value actually changes.
			if (_intValue == value)
			{
				return;
			}

			_intValue = value;
			OnValueChanged();
		}
	}
}

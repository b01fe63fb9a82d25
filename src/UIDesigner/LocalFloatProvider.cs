using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A provider that returns a float based on the value hard-coded in this provider.
	/// </summary>
	[AddComponentMenu("UI Designer/Providers/Float/Local Float")]
	public class LocalFloatProvider : FloatProvider
	{
		[SerializeField]
		private float _floatValue;

		public override float value
		{
			get
			{
				return _floatValue;
			}
		}

		public override void SetValue(float value)
		{
			// Values within float tolerance count as equal and notify no one.
			if (Mathf.Approximately(_floatValue, value))
			{
				return;
			}

			_floatValue = value;
			OnValueChanged();
		}
	}
}

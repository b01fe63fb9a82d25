using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A provider that monitors an int provider and copies the value to an internal one.
	/// </summary>
	[AddComponentMenu("UI Designer/Providers/Int/Replicated Local Int")]
	public class ReplicatedLocalIntProvider : LocalIntProvider
	{
		[SerializeField]
		private IntProviderReference _target;

		[SerializeField]
		private IntProviderReference _minValue;

		[SerializeField]
		private IntProviderReference _maxValue;

		/// <summary>
		/// If defined, the value is only copied when the value of the provider is <c>True</c>
		/// </summary>
		/// <value>The condition.</value>
		[SerializeField]
		private BoolProviderReference _condition;

		/// <summary>
		/// Passing true copies the target's current value as soon as the component wakes.
		/// </summary>
		protected void Awake()
		{
			_target.AddValueChangedListener(OnTargetChanged, true);
		}

		protected void OnDestroy()
		{
			_target.RemoveValueChangedListener(OnTargetChanged);
		}

		/// <summary>
		/// Any failed check keeps the last copied value rather than clamping to a limit. Undefined
		/// limits and an undefined condition do not block the copy.
		/// </summary>
		protected void OnTargetChanged()
		{
			if (_condition.defined && !_condition.value)
			{
				return;
			}

			if (_minValue.defined && _target.value < _minValue.value)
			{
				return;
			}

			if (_maxValue.defined && _target.value > _maxValue.value)
			{
				return;
			}

			SetValue(_target.value);
		}
	}
}

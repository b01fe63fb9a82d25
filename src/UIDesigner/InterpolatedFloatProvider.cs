using System.Collections;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A provider that interpolates a float value over time.
	/// The target value is set to the FloatProvider given to this component.
	/// When the current value is changed, the target value that is listened to will change the value over time.
	/// </summary>
	[AddComponentMenu("UI Designer/Providers/Float/Interpolated Float")]
	public class InterpolatedFloatProvider : FloatProvider
	{
		/// <summary>
		/// Provider whose value this component eases toward; it is also written through by
		/// SetValue.
		/// </summary>
		[SerializeField]
		private FloatProviderReference _target;

		/// <summary>
		/// Seconds of animation per unit of difference between the current and target values.
		/// </summary>
		[SerializeField]
		private float _updateTimeScale;

		/// <summary>
		/// Upper limit on the animation length in seconds, however large the difference.
		/// </summary>
		[SerializeField]
		private float _maxUpdateDuration;

		[SerializeField]
		private EventReference _interpolationFinishedEvent;

		private float _value;
		public override float value
		{
			get
			{
				return _value;
			}
		}

		protected void Awake()
		{
			// Passing false skips the immediate call, so no animation starts before a change
			// happens.
			_target.AddValueChangedListener(OnTargetChanged, false);
		}

		protected void OnDestroy()
		{
			_target.RemoveValueChangedListener(OnTargetChanged);
		}

		/// <summary>
		/// Sets the value of this provider.
		/// This value will quickly be overwritten to the target; you should use this method only to do 'instant' data clean-up.
		/// </summary>
		/// <param name="value">Value.</param>
		public override void SetValue(float value)
		{
			// The internal value is set before the target, so the resulting target change matches
			// the current value and starts no animation.
			_value = value;
			_target.SetValue(value);

			OnValueChanged();
		}

		private void OnTargetChanged()
		{
			// A new target restarts the animation from wherever the current value has reached.
			StopAllCoroutines();

			// If the target value is equal to our internal value, no need to interpolate over time.
			if (Mathf.Approximately(_value, _target.value))
			{
				return;
			}

			StartCoroutine(InterpolateValue());
		}

		protected IEnumerator InterpolateValue()
		{
			var startValue = _value;
			// Example: a value of 2 moving to 10 with a time scale of 0.5 gives 4 seconds, capped
			// by the maximum duration. A duration of zero skips the loop.
			var duration = Mathf.Min(Mathf.Abs(_target.value - startValue) * _updateTimeScale, _maxUpdateDuration);
			var time = 0f;

			while (time < duration)
			{
				time += Time.deltaTime;

				// The target is read every frame, so a target that moves during the animation is
				// still followed.
				_value = Mathf.Lerp(startValue, _target.value, time / duration);
				OnValueChanged();

				yield return null;
			}

			// Snaps to the exact target, since the last frame can stop short of it or overshoot
			// it.
			if (!Mathf.Approximately(_value, _target.value))
			{
				_value = _target.value;
				OnValueChanged();
			}

			// Sent only when the animation runs to its end, not when it is stopped by a new
			// target.
			_interpolationFinishedEvent.Send();
		}
	}
}

using System.Collections;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A provider that interpolates an int value over time.
	/// The target value is set to the IntProvider given to this component.
	/// When the current value is changed, the target value that is listened to will change the value over time.
	/// </summary>
	[AddComponentMenu("UI Designer/Providers/Int/Interpolated Int")]
	public class InterpolatedIntProvider : IntProvider
	{
		[SerializeField]
		private IntProviderReference _target;

		/// <summary>
		/// Seconds between steps, and also the seconds of animation per unit of difference.
		/// </summary>
		[SerializeField]
		private float _updateInterval;

		[SerializeField]
		private float _maxUpdateDuration;

		[SerializeField]
		private EventReference _interpolationTickedEvent;

		[SerializeField]
		private EventReference _interpolationFinishedEvent;

		private int _value;
		public override int value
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

		public override void SetValue(int value)
		{
			// The internal value is set first, so the resulting target change is a no-op.
			_value = value;
			_target.SetValue(value);

			OnValueChanged();
		}

		private void OnTargetChanged()
		{
			// A new target restarts counting from the value currently shown.
			StopAllCoroutines();
			
			// If the target value is equal to our internal value, no need to interpolate over time.
			if (_value == _target.value)
			{
				return;
			}

			// If the target value is one greater or less than our internal value, simply set the value to the target value.
			if (Mathf.Abs(_value - _target.value) == 1)
			{
				_value = _target.value;
				OnValueChanged();

				return;
			}

			StartCoroutine(InterpolateValue());
		}

		protected IEnumerator InterpolateValue()
		{
			var startValue = _value;
			// Example: counting from 5 to 25 with a 0.1 second interval gives 2 seconds, capped by
			// the maximum duration.
			var duration = Mathf.Min(Mathf.Abs(_target.value - startValue) * _updateInterval, _maxUpdateDuration);
			var time = 0f;

			while (time < duration)
			{
				// Wait for the desired number of seconds.
				var waitTime = 0f;
				// Waits at least one frame and at least the interval, so the time gained per step
				// can exceed the interval.
				while (waitTime < _updateInterval)
				{
					yield return null;
					waitTime += Time.deltaTime;
				}
				time += waitTime;

				// The cast truncates toward zero, so a step can repeat a value; the check below
				// skips notifying for repeats.
				var newValue = (int)Mathf.Lerp(startValue, _target.value, time / duration);
				if (_value != newValue)
				{
					_value = newValue;
					OnValueChanged();
					_interpolationTickedEvent.Send();
				}
			}

			// Applies the exact target if truncation or the cap left the value short of it.
			if (_value != _target.value)
			{
				_value = _target.value;
				OnValueChanged();
				_interpolationTickedEvent.Send();
			}

			_interpolationFinishedEvent.Send();
		}
	}
}

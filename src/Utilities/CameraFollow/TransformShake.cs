using System;
using UnityEngine;

namespace Utilities.CameraFollow
{
	/// <summary>
	/// How a TransformShake moves: for duration seconds, swinging frequency times a second, by at
	/// most amplitude, fading to rest.
	/// </summary>
	[Serializable]
	public class TransformShakeSettings
	{
		public float duration;
		public float amplitude;
		public float frequency;
	}

	/// <summary>
	/// Shakes its transform about its resting local position; a new shake replaces the running one.
	/// </summary>
	public class TransformShake : MonoBehaviour
	{
		protected TransformShakeSettings _settings;
		protected Vector3 _restPosition;
		protected float _time;

		public void Shake(TransformShakeSettings settings)
		{
			if (_settings == null)
			{
				_restPosition = transform.localPosition;
			}

			_settings = settings;
			_time = 0f;
		}

		protected void LateUpdate()
		{
			if (_settings == null)
			{
				return;
			}

			_time += Time.deltaTime;
			if (_time >= _settings.duration)
			{
				transform.localPosition = _restPosition;
				_settings = null;
				return;
			}

			float strength = _settings.amplitude * (1f - _time / _settings.duration);
			float phase = _time * _settings.frequency * 2f * Mathf.PI;
			transform.localPosition = _restPosition + new Vector3(Mathf.Sin(phase), Mathf.Cos(phase * 1.3f), 0f) * strength;
		}
	}
}

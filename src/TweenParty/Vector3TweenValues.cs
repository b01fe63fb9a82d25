/*
 * Serializable, read-only settings for Vector3 tweens such as scale: the target vector, the
 * easing, the duration, and the delay. The delay defaults to zero in the constructor.
 */
using System;
using UnityEngine;

namespace TweenParty
{
	[Serializable]
	public struct Vector3TweenValues : ITweenValues
	{
		[SerializeField] private Vector3 _value;
		[SerializeField] private Easing _easing;
		[SerializeField] private float _duration;
		[SerializeField] private float _delay;

		public Vector3 value { get { return _value; } }
		public Easing easing { get { return _easing; } }
		public float duration { get { return _duration; } }
		public float delay { get { return _delay; } }
		public Vector3TweenValues(Vector3 value, Easing easing, float duration, float delay = 0f)
		{
			_value = value;
			_easing = easing;
			_duration = duration;
			_delay = delay;
		}
	}
}

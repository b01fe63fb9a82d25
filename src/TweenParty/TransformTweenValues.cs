/*
 * Serializable, read-only settings for position or rotation tweens: a target vector, a flag
 * choosing local or world space, the easing, the duration, and the delay. The delay defaults to
 * zero when it is left out of the constructor.
 */
using System;
using UnityEngine;

namespace TweenParty
{
	[Serializable]
	public struct TransformTweenValues : ITweenValues
	{
		[SerializeField] private Vector3 _value;
		/// <summary>
		/// When true, the tweens read and write localPosition or localEulerAngles instead of the
		/// world-space properties.
		/// </summary>
		[SerializeField] private bool _local;
		[SerializeField] private Easing _easing;
		[SerializeField] private float _duration;
		[SerializeField] private float _delay;

		public Vector3 value { get { return _value; } }
		public bool local { get { return _local; } }
		public Easing easing { get { return _easing; } }
		public float duration { get { return _duration; } }
		public float delay { get { return _delay; } }
		public TransformTweenValues(Vector3 value, bool local, Easing easing, float duration, float delay = 0f)
		{
			_value = value;
			_local = local;
			_easing = easing;
			_duration = duration;
			_delay = delay;
		}
	}
}

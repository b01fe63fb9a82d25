/*
 * Serializable, read-only tween settings for a color: the target color, the easing, the duration,
 * and the delay before it starts. All of them can be edited in the inspector through the private
 * fields.
 */
using System;
using UnityEngine;

namespace TweenParty
{
	[Serializable]
	public struct ColorTweenValues : ITweenValues
	{
		[SerializeField] private Color _value;
		[SerializeField] private Easing _easing;
		[SerializeField] private float _duration;
		[SerializeField] private float _delay;

		public Color value { get { return _value; } }
		public Easing easing { get { return _easing; } }
		public float duration { get { return _duration; } }
		public float delay { get { return _delay; } }
		public ColorTweenValues(Color color, Easing easing, float duration, float delay)
		{
			_value = color;
			_easing = easing;
			_duration = duration;
			_delay = delay;
		}
	}
}

/*
 * Serializable, read-only settings for Vector2 tweens such as the RectTransform size, anchor,
 * offset and pivot tweens: the target, the easing, the duration, and the delay. The delay has no
 * default and must always be given.
 */
using System;
using UnityEngine;

namespace TweenParty
{
	[Serializable]
	public struct Vector2TweenValues : ITweenValues
	{
		[SerializeField] private Vector2 _value;

		[SerializeField] private Easing _easing;
		[SerializeField] private float _duration;
		[SerializeField] private float _delay;

		public Vector2	value	{	get	{	return _value;	}	}
		public Easing	easing	{	get	{	return _easing;	}	}
		public float	duration	{	get	{	return _duration;	}	}
		public float	delay	{	get	{	return _delay;	}	}
		public Vector2TweenValues(Vector2 value, Easing easing, float duration, float delay)
		{
			_value = value;
			_easing = easing;
			_duration = duration;
			_delay = delay;
		}
	}
}

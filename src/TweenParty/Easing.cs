using System;
using TweenEasing;
using UnityEngine;

namespace TweenParty
{
	/// <summary>
	/// Inspector choice of an easing curve. The default value is linear.
	/// </summary>
	[Serializable]
	public struct Easing
	{
		[SerializeField] private EasingType _type;
		[SerializeField] private EasingMode _mode;

		public Easing(EasingType type, EasingMode mode)
		{
			_type = type;
			_mode = mode;
		}

		/// <summary>
		/// Eased progress for time seconds out of duration: 0 at the start and exactly 1 at the end
		/// (and 1 when duration is 0 or less); curves such as Back may overshoot in between.
		/// </summary>
		public float Ease(float time, float duration)
		{
			return Easings.Get(_type, _mode)(time, duration);
		}
	}
}

using System;
using UnityEngine;

namespace TweenEasing
{
	public enum EasingType
	{
		Linear,
		Quadratic,
		Quartic,
		Back,
		Bounce
	}

	public enum EasingMode
	{
		In,
		Out
	}

	/// <summary>
	/// Every easing function maps time t out of duration d to eased progress: 0 at the start and
	/// exactly 1 from the end on, and 1 when d is 0 or less. Back overshoots in between.
	/// </summary>
	public static class Easings
	{
		private static readonly Func<float, float, float>[] _functions =
		{
			Linear.EaseIn, Linear.EaseOut,
			Quadratic.EaseIn, Quadratic.EaseOut,
			Quartic.EaseIn, Quartic.EaseOut,
			Back.EaseIn, Back.EaseOut,
			Bounce.EaseIn, Bounce.EaseOut
		};

		public static Func<float, float, float> Get(EasingType type, EasingMode mode)
		{
			return _functions[(int)type * 2 + (int)mode];
		}

		/// <summary>
		/// t / d clamped to 0..1.
		/// </summary>
		public static float Progress(float t, float d)
		{
			return d > 0f ? Mathf.Clamp01(t / d) : 1f;
		}
	}

	public static class Linear
	{
		public static float EaseIn(float t, float d) { return Easings.Progress(t, d); }
		public static float EaseOut(float t, float d) { return Easings.Progress(t, d); }
	}

	public static class Quadratic
	{
		public static float EaseIn(float t, float d)
		{
			float p = Easings.Progress(t, d);
			return p * p;
		}

		public static float EaseOut(float t, float d)
		{
			float p = Easings.Progress(t, d);
			return p * (2f - p);
		}
	}

	public static class Quartic
	{
		public static float EaseIn(float t, float d)
		{
			float p = Easings.Progress(t, d);
			return p * p * p * p;
		}

		public static float EaseOut(float t, float d)
		{
			float p = 1f - Easings.Progress(t, d);
			return 1f - p * p * p * p;
		}
	}

	/// <summary>
	/// Pulls back below 0 before the start (In) or overshoots past 1 before the end (Out).
	/// </summary>
	public static class Back
	{
		private const float _overshoot = 1.70158f;

		public static float EaseIn(float t, float d)
		{
			float p = Easings.Progress(t, d);
			return p >= 1f ? 1f : p * p * ((_overshoot + 1f) * p - _overshoot);
		}

		public static float EaseOut(float t, float d)
		{
			float p = Easings.Progress(t, d) - 1f;
			return p * p * ((_overshoot + 1f) * p + _overshoot) + 1f;
		}
	}

	public static class Bounce
	{
		public static float EaseIn(float t, float d)
		{
			float p = Easings.Progress(t, d);
			return p >= 1f ? 1f : 1f - Out(1f - p);
		}

		public static float EaseOut(float t, float d)
		{
			float p = Easings.Progress(t, d);
			return p >= 1f ? 1f : Out(p);
		}

		/// <summary>
		/// Four falling arcs of decreasing height, the last landing on 1.
		/// </summary>
		private static float Out(float p)
		{
			if (p < 1f / 2.75f)
			{
				return 7.5625f * p * p;
			}
			if (p < 2f / 2.75f)
			{
				p -= 1.5f / 2.75f;
				return 7.5625f * p * p + 0.75f;
			}
			if (p < 2.5f / 2.75f)
			{
				p -= 2.25f / 2.75f;
				return 7.5625f * p * p + 0.9375f;
			}
			p -= 2.625f / 2.75f;
			return 7.5625f * p * p + 0.984375f;
		}
	}
}

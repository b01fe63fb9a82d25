using System;
using TweenEasing;

/// <summary>
/// Inspector choice of one of the TweenEasing functions; the default is linear.
/// </summary>
[Serializable]
public class SerializedTweenEasing
{
	public EasingType type;
	public EasingMode mode;

	/// <summary>
	/// Called as function(time, duration); gives the eased progress.
	/// </summary>
	public Func<float, float, float> function { get { return Easings.Get(type, mode); } }
}

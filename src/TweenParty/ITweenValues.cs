namespace TweenParty
{
	/// <summary>
	/// The timing every tween values struct carries; Tween&lt;T&gt; reads it to turn elapsed time
	/// into eased progress.
	/// </summary>
	public interface ITweenValues
	{
		Easing easing { get; }
		float duration { get; }
		float delay { get; }
	}
}

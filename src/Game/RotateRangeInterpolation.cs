namespace Game
{
	/// <summary>
	/// Closest swings smoothly between the ends of the range; Step snaps from end to end.
	/// </summary>
	public enum RotateRangeInterpolation
	{
		Closest,
		Step
	}
}

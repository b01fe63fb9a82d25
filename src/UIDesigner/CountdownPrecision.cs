namespace UIDesigner
{
	/// <summary>
	/// Coarsest field a countdown shows; ordered, so each level includes the finer ones.
	/// </summary>
	public enum CountdownPrecision
	{
		Second,
		Minute,
		Hour,
		Day
	}
}

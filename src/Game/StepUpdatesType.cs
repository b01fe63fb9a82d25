namespace Game
{
	/// <summary>
	/// Whether a projectile catches up in fixed 17 ms steps: never, only while it accelerates, or
	/// always. Listeners' values merge by the highest.
	/// </summary>
	public enum StepUpdatesType
	{
		Off = 0,
		Acceleration = 1,
		On = 2
	}
}

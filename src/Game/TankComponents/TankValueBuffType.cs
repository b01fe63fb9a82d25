namespace Game.TankComponents
{
	/// <summary>
	/// How a TankValueBuff changes a stat: add or multiply by its value, or cap it from above (Min)
	/// or below (Max).
	/// </summary>
	public enum TankValueBuffType
	{
		Add,
		Multiply,
		Min,
		Max
	}
}

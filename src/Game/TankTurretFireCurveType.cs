namespace Game
{
	/// <summary>
	/// The x axis of a TankTurretFireCurve.
	/// </summary>
	public enum TankTurretFireCurveType
	{
		HoldTime,
		Shots
	}
}

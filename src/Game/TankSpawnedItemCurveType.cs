namespace Game
{
	/// <summary>
	/// The x axis of a TankSpawnedItemCurve: time since the item was created, shot number or hold
	/// time.
	/// </summary>
	public enum TankSpawnedItemCurveType
	{
		Time,
		Shots,
		HoldTime
	}
}

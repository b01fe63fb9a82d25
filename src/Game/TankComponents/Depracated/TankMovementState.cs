namespace Game.TankComponents.Depracated
{
	/// <summary>
	/// Whether the deprecated TankMovement stands on a floor or falls.
	/// </summary>
	public enum TankMovementState
	{
		Grounded,
		Airborn
	}
}

namespace Game.TankComponents
{
	/// <summary>
	/// A weapon's fire/reload state. Sent in two bits, so at most four values; Ready is the zero
	/// a fresh state starts from.
	/// </summary>
	public enum WeaponState
	{
		Ready,
		Firing,
		Reloading,
		Done
	}
}

namespace Game.TankComponents
{
	/// <summary>
	/// How a weapon fires while the trigger is held: Single fires one shot per press, Continuous
	/// fires at its shot rate, Release charges shots and fires them on let-go. Simultaneous is the
	/// name the HUD shows shots left under.
	/// </summary>
	public enum WeaponFireType
	{
		Single,
		Continuous,
		Release,
		Simultaneous
	}
}

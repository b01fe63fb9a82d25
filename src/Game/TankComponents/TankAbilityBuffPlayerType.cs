namespace Game.TankComponents
{
	/// <summary>
	/// Which of an ability's tanks a buff node reaches.
	/// </summary>
	public enum TankAbilityBuffPlayerType
	{
		Teammates,
		Enemy
	}
}

namespace Game
{
	/// <summary>
	/// Whose attacks may damage a projectile.
	/// </summary>
	[System.Flags]
	public enum ProjectileDamageReceiverFlags
	{
		None = 0,
		Owner = 1,
		Team = 2,
		Enemy = 4
	}
}

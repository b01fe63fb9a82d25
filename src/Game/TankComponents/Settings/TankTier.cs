namespace Game.TankComponents.Settings
{
	/// <summary>
	/// A tank's tier, unlocked by the player's tier XP. Values run 0..n-1 in order: they are cast
	/// from indices, and their names are the backend's "_TierN" suffixes.
	/// </summary>
	public enum TankTier
	{
		Tier0,
		Tier1,
		Tier2,
		Tier3
	}
}

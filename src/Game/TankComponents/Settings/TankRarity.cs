namespace Game.TankComponents.Settings
{
	/// <summary>
	/// A tank's rarity. Values run 0..n-1 in this order: they are cast from indices, and their
	/// names are the keys of the backend's upgrade costs and starter packs.
	/// </summary>
	public enum TankRarity
	{
		Common,
		Uncommon,
		Rare,
		VIP
	}
}

namespace Game.UI
{
	/// <summary>
	/// The currency a store category sells. Coins are the soft currency (bought with gems, after a
	/// confirmation); gems are the hard one.
	/// </summary>
	public enum StoreListCategoryCurrencyType
	{
		Coins,
		Gems,
		Soft = Coins
	}
}

namespace Game.TankComponents.Progression
{
	/// <summary>
	/// What a store item costs: coins, gems or real money.
	/// </summary>
	public enum StoreItemCurrencyType
	{
		Coins,
		Gems,
		RealMoney
	}
}

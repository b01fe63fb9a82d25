namespace Game.TankComponents
{
	/// <summary>
	/// Told by an ability's tank provider when a tank enters or leaves its list.
	/// </summary>
	public interface ITankAbilityTankProviderUpdateListener
	{
		void OnTankAddedToList(Tank tank);
		void OnTankRemovedFromList(Tank tank);
	}
}

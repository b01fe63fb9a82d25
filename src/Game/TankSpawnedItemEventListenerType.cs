namespace Game
{
	/// <summary>
	/// The events a tank spawned item hands to the listeners that ask for them.
	/// </summary>
	public enum TankSpawnedItemEventListenerType
	{
		OnCreated,
		OnDestroyed,
		OnUpdated,
		OnHitTank,
		OnHitWall,
		OnHitDoor,
		OnHitDamageReceiverCollision,
		OnDamaged
	}
}

namespace Game
{
	/// <summary>
	/// A node of a tank spawned item. Its maxima size the item's network fields; it hears only the
	/// events it asks for.
	/// </summary>
	public interface ITankSpawnedItemEventListener
	{
		float maxTime { get; }
		float maxHoldTime { get; }
		int maxShots { get; }

		bool ReceivesMessageType(TankSpawnedItemEventListenerType type);

		void OnCreated();
		void OnDestroyed();
		void OnActivate();
		void OnDeactivate();
	}
}

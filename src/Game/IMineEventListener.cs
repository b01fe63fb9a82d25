namespace Game
{
	/// <summary>
	/// A mine node. Each hook returns true when the mine should be destroyed.
	/// </summary>
	public interface IMineEventListener : ITankSpawnedItemEventListener
	{
		bool OnUpdated(float time, ref float rotation);
		bool OnHitDamageReceiverCollision(DamageReceiverCollision collision);
	}
}

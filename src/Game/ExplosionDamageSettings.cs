namespace Game
{
	/// <summary>
	/// Damage at the centre and at the edge of an explosion, for the receivers of the given kinds.
	/// </summary>
	[System.Serializable]
	public class ExplosionDamageSettings
	{
		public int centerDamage;
		public int edgeDamage;
		public DamageReceiverCollisionFlags collisionFlags;
	}
}

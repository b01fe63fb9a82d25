namespace Game
{
	/// <summary>
	/// What a damage receiver collider is to an attacker. The tank bits match TankTeamFlags, and
	/// the two projectile bits are 32 and 64, so (DamageReceiverCollisionFlags)(-97) is every flag
	/// but those two.
	/// </summary>
	[System.Flags]
	public enum DamageReceiverCollisionFlags
	{
		None = 0,
		TankOwner = 1,
		Owner = TankOwner,
		TankTeammate = 2,
		TankEnemy = 4,
		StaticResource = 8,
		DestructibleBarrier = 16,
		ProjectileEnemy = 32,
		ProjectileTeammate = 64,
		Projectile = ProjectileEnemy | ProjectileTeammate,
		DestructibleExplosive = 128,
		DetonationZone = 256,
		Extra1 = 512,
		All = ~0
	}
}

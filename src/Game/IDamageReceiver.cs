namespace Game
{
	/// <summary>
	/// Something that takes damage from a player: tanks, projectiles and destructible objects.
	/// </summary>
	public interface IDamageReceiver
	{
		void Damage(TankPlayer.TankPlayerReference player, int amount, bool predicted = true);
	}
}

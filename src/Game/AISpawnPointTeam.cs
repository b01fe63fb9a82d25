namespace Game
{
	/// <summary>
	/// The team an AI spawn point puts its player on: its own, the local player's, or another.
	/// </summary>
	public enum AISpawnPointTeam
	{
		SoloGame,
		Teammate,
		Enemy
	}
}

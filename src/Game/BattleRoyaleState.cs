namespace Game
{
	/// <summary>
	/// A battle royale round: waiting for players, counting down, running, then showing results.
	/// </summary>
	public enum BattleRoyaleState
	{
		Waiting,
		Starting,
		Running,
		Ending
	}
}

namespace Game.UI.Tutorial.InGame
{
	/// <summary>What must hold for an in-game tutorial message group to show.</summary>
	public enum TutorialMessageGroupConditions
	{
		PlayerDead,
		PlayerAlive,
		PlayerLevel0,
		PlayerCantLevelUp,
		PlayerSpectatingTeammate,
		PlayerHasntMoved,
		PlayerHasntFired
	}
}

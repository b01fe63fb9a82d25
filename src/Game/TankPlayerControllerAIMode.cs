namespace Game
{
	/// <summary>
	/// What an AI controller does with its tank.
	/// </summary>
	public enum TankPlayerControllerAIMode
	{
		MoveRandom,
		MoveToPoint,
		MoveInVolume,
		AttackTargetPlayer
	}
}

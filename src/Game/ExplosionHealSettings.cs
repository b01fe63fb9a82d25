namespace Game
{
	/// <summary>
	/// Healing at the centre and at the edge of an explosion, for the tanks of the given teams.
	/// </summary>
	[System.Serializable]
	public class ExplosionHealSettings
	{
		public int centerHealing;
		public int edgeHealing;
		public TankTeamFlags collisionFlags;
	}
}

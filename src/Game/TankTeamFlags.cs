using System;

namespace Game
{
	/// <summary>
	/// Which tanks an effect reaches, seen from the tank that caused it.
	/// </summary>
	[Flags]
	public enum TankTeamFlags
	{
		TankOwner = 1,
		TankTeammate = 2,
		TankEnemy = 4
	}
}

/*
 * Treats two team references as equal when their teamId values match, and uses that id itself as
 * the hash, so hashed collections group teams by id alone.
 */
using System.Collections.Generic;

namespace Game
{
	public class TankPlayerTeamIdComparer : IEqualityComparer<TankPlayerTeam.TankPlayerTeamReference>
	{
		public bool Equals (TankPlayerTeam.TankPlayerTeamReference team0, TankPlayerTeam.TankPlayerTeamReference team1)
		{
			return team0.teamId == team1.teamId;
		}
		public int GetHashCode (TankPlayerTeam.TankPlayerTeamReference team)
		{
			return team.teamId;
		}
	}
}

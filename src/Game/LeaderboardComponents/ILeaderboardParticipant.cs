namespace Game.LeaderboardComponents
{
	using UnityEngine;

	/// <summary>
	/// An entry of an in-match leaderboard: a player or a team.
	/// </summary>
	public interface ILeaderboardParticipant
	{
		string name { get; }
		int stars { get; }
		int index { get; }
		Sprite icon { get; }
		int rank { get; set; }
		int score { get; }
	}
}

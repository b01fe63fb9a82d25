namespace Game.TournamentComponents
{
	/// <summary>
	/// An entry of a tournament: a player or a team.
	/// </summary>
	public interface ITournamentParticipant
	{
		string name { get; }
		int index { get; }
		int rank { get; set; }
		int score { get; }
	}
}

/*
 * Team-based tournament whose per-team records are KDTournamentTeamData, adding nothing more.
 */
using UnityEngine;

namespace Game.TournamentComponents
{
    public class KDTeamTournament : TeamTournament<KDTournamentTeamData>
    {
    }
}

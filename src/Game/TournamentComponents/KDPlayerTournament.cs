/*
 * Player-based tournament whose per-player records are KDTournamentPlayerData, adding nothing
 * more.
 */
using UnityEngine;

namespace Game.TournamentComponents
{
    public class KDPlayerTournament : PlayerTournament<KDTournamentPlayerData>
    {
    }
}

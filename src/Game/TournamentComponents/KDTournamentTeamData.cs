/*
 * Per-team tournament record that adds one point to its score each time its team raises
 * onPlayerDestroyedTank, and ignores onPlayerTankDestroyed.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game.TournamentComponents
{
    public class KDTournamentTeamData : TournamentTeamData<KDTournamentTeamData>
    {
        protected override void OnCreated(TankPlayerTeam team)
        {
            base.OnCreated(team);
            // Both handlers are detached in OnDestroyed, so they stay attached only for the
            // record's lifetime.
            team.onPlayerDestroyedTank += OnPlayerDestroyedTank;
            team.onPlayerTankDestroyed += OnPlayerTankDestroyed;
        }

        protected override void OnDestroyed(TankPlayerTeam team)
        {
            base.OnDestroyed(team);
            team.onPlayerDestroyedTank -= OnPlayerDestroyedTank;
            team.onPlayerTankDestroyed -= OnPlayerTankDestroyed;
        }

        protected void OnPlayerDestroyedTank()
        {
            // Goes through the score setter, so the point only counts on the server while an
            // unfinished tournament is active.
            score++;
        }

        protected void OnPlayerTankDestroyed()
        {
        }
    }
}

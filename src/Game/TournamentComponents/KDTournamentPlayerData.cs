/*
 * Per-player tournament record that adds one point to its score each time its player raises
 * onDestroyedPlayerTank, and ignores onTankDestroyedByPlayer.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game.TournamentComponents
{
    public class KDTournamentPlayerData : TournamentPlayerData<KDTournamentPlayerData>
    {
        protected override void OnCreated(TankPlayer player)
        {
            base.OnCreated(player);
            // Both handlers are detached in OnDestroyed, so they stay attached only for the
            // record's lifetime.
            player.onDestroyedPlayerTank += OnDestroyedPlayerTank;
            player.onTankDestroyedByPlayer += OnTankDestroyedByPlayer;
        }

        protected override void OnDestroyed(TankPlayer player)
        {
            base.OnDestroyed(player);
            player.onDestroyedPlayerTank -= OnDestroyedPlayerTank;
            player.onTankDestroyedByPlayer -= OnTankDestroyedByPlayer;
        }

        protected void OnDestroyedPlayerTank(DestroyedPlayerTankInfo info)
        {
            // Goes through the score setter, which ignores the change unless on the server with an
            // active, unfinished tournament.
            score++;
        }

        /// <summary>
        /// Left empty, so this event never changes the score.
        /// </summary>
        protected void OnTankDestroyedByPlayer(DestroyedPlayerTankInfo info)
        {
        }
    }
}

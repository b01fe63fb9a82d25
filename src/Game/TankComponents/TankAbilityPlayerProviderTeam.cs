/*
 * Supplies a tank list holding the tanks of every player on the ability player's team.
 * UpdatePlayers first drops listed tanks that are no longer teammates, then adds teammates' tanks
 * that are missing, and reports each change to the listener. A teammate whose tank reference
 * resolves to null is skipped. Starting capacity is 4.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using Utilities;
using Utilities.Networking;

namespace Game.TankComponents
{
    [AddComponentMenu("Ability Player Providers/Team")]
    public class TankAbilityPlayerProviderTeam : TankAbilityTankProvider
    {
        /// <summary>
        /// Initial size of the tanks list.
        /// </summary>
        protected override int _playerListSize { get { return 4; } }

        public override void UpdatePlayers(ITankAbilityTankProviderUpdateListener listener)
        {
            // Without a player or a team there are no teammates, so the list is emptied and each
            // removal is reported.
            if (_ability.player.isNullReference || _ability.player.team.isNullReference)
            {
                ClearPlayers(listener);
                return;
            }
            
            // Purge any teammates that we aren't part of the team anymore
            int emptySlots = 0;
            // In-place compaction. For [A,B,C] where B changed team: B is counted and reported
            // removed, C moves to index 1, and Truncate(1) leaves [A,C] with order kept.
            for (int i = 0; i < tanks.Count; ++i)
            {
                if (!tanks[i].IsTeammate(_ability.player))
                {
                    ++emptySlots;
                    _sortedTanks.Remove(tanks[i]);
                    if (listener != null)
                        listener.OnTankRemovedFromList(tanks[i]);
                }
                else
                {
                    tanks[i - emptySlots] = tanks[i];
                }
            }
            if (emptySlots > 0)
                tanks.Truncate(emptySlots);
            
            // Add any teammates that are missing from the teammates list
            TankPlayerTeam.TankPlayerTeamPlayersList teammates = _ability.player.team.players;
            for (int i = 0; i < teammates.Count; ++i)
            {
                TankPlayer.TankPlayerReference player = teammates[i];

                // Resolves the player's tank reference; null when that player currently has no
                // tank, and that player is skipped.
                PlayerTank tank = PlayerTank.GetTankForReference(player.tank);
                if (tank == null || _sortedTanks.Contains(tank))
                    continue;
                
                AddTank(tank);
                if (listener != null)
                    listener.OnTankAddedToList(tank);
            }
        }

        /// <summary>
        /// Initial fill with the team's tanks, without listener notifications or duplicate checks,
        /// so it expects an empty list.
        /// </summary>
        protected override void PopulatePlayersList()
        {
            if (_ability.player.isNullReference)
                return;
            
            TankPlayerTeam.TankPlayerTeamPlayersList teammates = _ability.player.team.players;
            for (int i = 0; i < teammates.Count; ++i)
            {
                TankPlayer.TankPlayerReference player = teammates[i];

                PlayerTank tank = PlayerTank.GetTankForReference(player.tank);
                if (tank == null)
                    continue;
                
                AddTank(tank);
            }
        }
    }
}

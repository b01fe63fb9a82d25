/*
 * Supplies a tank list holding only the ability's own tank. The tank is present only while the
 * ability has both a player reference and a tank.
 */
using UnityEngine;
using UnityEngine.Networking;
using Utilities;
using Utilities.Networking;

namespace Game.TankComponents
{
    [AddComponentMenu("Ability Player Providers/Solo")]
    public class TankAbilityPlayerProviderSolo : TankAbilityTankProvider
    {
        /// <summary>
        /// Only the ability's own tank is ever listed.
        /// </summary>
        protected override int _playerListSize { get { return 1; } }

        public override void UpdatePlayers(ITankAbilityTankProviderUpdateListener listener)
        {
            // If the player or the tank is gone, the list is emptied and the listener is told of
            // the removal.
            if (_ability.player.isNullReference || _ability.tank == null)
            {
                ClearPlayers(listener);
                return;
            }
            
            // Adds only while the list is empty, so repeated updates never add the tank twice or
            // report it twice.
            if (tanks.Count == 0)
            {
                AddTank(_ability.tank);
                if (listener != null)
                    listener.OnTankAddedToList(_ability.tank);
            }
        }

        /// <summary>
        /// Same rule as UpdatePlayers, but without notifying a listener.
        /// </summary>
        protected override void PopulatePlayersList()
        {
            if (!_ability.player.isNullReference && _ability.tank != null)
            {
                AddTank(_ability.tank);
            }
        }
    }
}

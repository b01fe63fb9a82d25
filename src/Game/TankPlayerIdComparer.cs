/*
 * Compares tank player references by playerId alone, so hashed collections treat references that
 * share an id as duplicates.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    public class TankPlayerIdComparer : IEqualityComparer<TankPlayer.TankPlayerReference>
    {
        public bool Equals(TankPlayer.TankPlayerReference player0, TankPlayer.TankPlayerReference player1)
        {
            return player0.playerId == player1.playerId;
        }

        public int GetHashCode(TankPlayer.TankPlayerReference player)
        {
            // Returning the id itself as the hash keeps equal ids in the same bucket, consistent
            // with Equals.
            return player.playerId;
        }
    }
}

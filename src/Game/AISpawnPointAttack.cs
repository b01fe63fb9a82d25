/*
 * A spawn point whose assigned AI is immediately ordered to attack the local user's player.
 */
using UnityEngine;

namespace Game
{
    [AddComponentMenu("AI/Spawn Point Attack")]
    public class AISpawnPointAttack : AISpawnPoint 
    {
        protected override void AssignController(TankPlayerControllerAI controller)
        {
            base.AssignController(controller);

            controller.AttackPlayer(_localUserController.player);
        }
    }
}

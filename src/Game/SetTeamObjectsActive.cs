/*
 * Switches three groups of objects on and off separately for each viewing player controller,
 * according to how the item's owner relates to that controller's player: same player, teammate or
 * enemy. Registration as a camera listener follows OnActivate and OnDeactivate. The two bool
 * fields decide whether the owner's own view counts as a teammate, an enemy, or neither.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    public abstract class SetTeamObjectsActive<T, U> : TankSpawnedItemNode<T, U>, ITankPlayerControllerCameraListener where T : TankSpawnedItem<T, U> where U : ITankSpawnedItemEventListener
    {
        public GameObject[] teammateObjects;
        public GameObject[] enemyObjects;
        public GameObject[] playerObjects;
        public bool playerCountsAsTeammate;
        public bool playerCountsAsEnemy;

        protected LinkedListNode<ITankPlayerControllerCameraListener> _playerControllerListenerNode;

        LinkedListNode<ITankPlayerControllerCameraListener> ITankPlayerControllerCameraListener.node { get { return _playerControllerListenerNode; } }

        protected override void Awake()
        {
            base.Awake();

            _playerControllerListenerNode = new LinkedListNode<ITankPlayerControllerCameraListener>(this);
        }

        public override void OnActivate()
        {
            base.OnActivate();

            TankPlayerController.AddCameraListener(this);
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();

            TankPlayerController.RemoveCameraListener(this);
        }

        void ITankPlayerControllerCameraListener.OnPlayerControllerBeginRender(TankPlayerController controller)
        {
            // The local flag compares player references, not teams.
            bool localPlayer = _tankSpawnedItem.player == controller.player;
            bool playerTeammate;

            {
                //Teammates (includes self)
                var projectilePlayerTeam = _tankSpawnedItem.player.team;
                var controllerPlayerTeam = controller.player.team;

                // Both teams must be non-null, so an owner viewing their own item counts as a
                // teammate only if they have a team.
                playerTeammate = projectilePlayerTeam.isNullReference == false && controllerPlayerTeam.isNullReference == false && projectilePlayerTeam == controllerPlayerTeam;
            }

            for (int i = 0; i < teammateObjects.Length; ++i)
                teammateObjects[i].gameObject.SetActive(playerTeammate && (!localPlayer || playerCountsAsTeammate));

            for (int i = 0; i < enemyObjects.Length; ++i)
                enemyObjects[i].gameObject.SetActive((localPlayer && playerCountsAsEnemy) || (!playerTeammate && !localPlayer));

            for (int i = 0; i < playerObjects.Length; ++i)
                playerObjects[i].SetActive(localPlayer);
        }
    }
}

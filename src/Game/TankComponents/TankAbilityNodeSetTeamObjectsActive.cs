/*
 * While the ability is in use, registers as a camera listener with TankPlayerController. Before
 * each player controller renders, it switches between two sets of objects. teammateObjects are
 * shown to viewers on the ability player's team and enemyObjects to everyone else. The ability's
 * own player sees the teammate set unless showPlayerEnemyObjects is set. Listening starts in
 * OnUsed and ends in OnStopped. The linked-list node the controller needs is made once in Awake.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using Utilities;
using Utilities.Networking;

namespace Game.TankComponents
{
    [AddComponentMenu("Ability Nodes/Set Team Objects Active")]
    public class TankAbilityNodeSetTeamObjectsActive : TankAbilityNode, ITankPlayerControllerCameraListener
    {
        public GameObject[] teammateObjects;
        public GameObject[] enemyObjects;

        /// <summary>
        /// When true, the ability's own player sees the enemy objects instead of the teammate
        /// objects.
        /// </summary>
        public bool showPlayerEnemyObjects;
        
        /// <summary>
        /// Node handed to TankPlayerController through the listener interface; it holds this
        /// instance and is reused on every add and remove.
        /// </summary>
        protected LinkedListNode<ITankPlayerControllerCameraListener> _playerControllerListenerNode;
        LinkedListNode<ITankPlayerControllerCameraListener> ITankPlayerControllerCameraListener.node
        {
            get { return _playerControllerListenerNode; }
        }
        
        protected override void Awake()
        {
            base.Awake();
            
            // Created in Awake so the node exists before OnUsed first registers this listener.
            _playerControllerListenerNode = new LinkedListNode<ITankPlayerControllerCameraListener>(this);
        }

        public override void OnUsed()
        {
            base.OnUsed();
            
            TankPlayerController.AddCameraListener(this);
        }

        public override void OnStopped()
        {
            base.OnStopped();
            
            TankPlayerController.RemoveCameraListener(this);
        }

        void ITankPlayerControllerCameraListener.OnPlayerControllerBeginRender(TankPlayerController controller)
        {
            bool teammateActive;
            // The viewing controller belongs to the ability's own player, so the choice comes from
            // showPlayerEnemyObjects instead of a team comparison.
            if (_ability.player == controller.player)
            {
                teammateActive = !showPlayerEnemyObjects;
            }
            else
            {
                TankPlayerTeam.TankPlayerTeamReference team1 = _ability.player.team, team2 = controller.player.team;
                // A viewer counts as a teammate only when both team references are set and equal.
                // If either player has no team, the viewer is treated as an enemy.
                teammateActive = !team1.isNullReference && !team2.isNullReference && team1 == team2;
            }
            
            // The two sets are always opposite: one is active and the other inactive for the
            // current viewer.
            for (int i = 0; i < teammateObjects.Length; ++i)
                teammateObjects[i].gameObject.SetActive(teammateActive);
            
            for (int i = 0; i < enemyObjects.Length; ++i)
                enemyObjects[i].gameObject.SetActive(!teammateActive);
        }
    }
}

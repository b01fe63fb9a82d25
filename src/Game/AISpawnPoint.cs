/*
 * Places AI-controlled tanks in the scene and pairs each spawn point with a computer-driven
 * controller. All spawn points share one Statics object, created by the first Awake and torn down
 * by the last OnDestroy. Statics follows controller add and remove events to learn the local
 * user's controller and the pool of AI controllers. A point calls RequestController, which assigns
 * an idle, team-compatible AI controller at once or parks the point in a pending list. Later
 * controller events drain that list. AssignController then configures the controller's player,
 * spawns its tank at the point's position and watches for the tank's destruction.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    public class AISpawnPoint : MonoBehaviour
    {
        /// <summary>
        /// Holds the state shared by every spawn point, so it can outlive any single point while at
        /// least one exists.
        /// </summary>
        private class Statics
        {
            public List<TankPlayerControllerAI> aiControllers;
            /// <summary>
            /// Points waiting for either a known local team or an idle controller, served in
            /// insertion order.
            /// </summary>
            public List<AISpawnPoint> pendingSpawnPoints;
            /// <summary>
            /// The first non-AI controller reported after this object was created; it stays in
            /// place until that same controller is removed.
            /// </summary>
            public TankPlayerController localUserController;

            public Statics()
            {
                aiControllers = new List<TankPlayerControllerAI>();
                pendingSpawnPoints = new List<AISpawnPoint>();

                // These subscriptions last as long as this object, so OnDestroy must run before it
                // is dropped or the handlers keep firing on a discarded instance.
                TankPlayerController.onControllerAdded += OnControllerAdded;
                TankPlayerController.onControllerRemoved += OnControllerRemoved;
                TankPlayerController.onAIControllerAdded += OnAIControllerAdded;
                TankPlayerController.onAIControllerRemoved += OnAIControllerRemoved;
            }

            public void OnDestroy()
            {
                TankPlayerController.onControllerAdded -= OnControllerAdded;
                TankPlayerController.onControllerRemoved -= OnControllerRemoved;
                TankPlayerController.onAIControllerAdded -= OnAIControllerAdded;
                TankPlayerController.onAIControllerRemoved -= OnAIControllerRemoved;
            }

            /// <summary>
            /// Team-based points need the local team to decide friend or foe, so they wait while no
            /// local user is known. SoloGame points go ahead even with a null team.
            /// </summary>
            public void AssignAIControllerToSpawnPoint(AISpawnPoint spawnPoint)
            {
                TankPlayerTeam.TankPlayerTeamReference localTeam;
                if (localUserController != null)
                {
                    localTeam = localUserController.player.team;
                }
                else
                {
                    localTeam = TankPlayerTeam.TankPlayerTeamReference.nullReference;
                }

                if (localTeam.isNullReference && spawnPoint.team != AISpawnPointTeam.SoloGame)
                {
                    pendingSpawnPoints.Add(spawnPoint);
                    return;
                }

                TankPlayerControllerAI controller = FindControllerForSpawnPoint(localTeam, spawnPoint);
                if (controller == null)
                {
                    pendingSpawnPoints.Add(spawnPoint);
                    // A new local player is requested, and the point stays pending until
                    // OnAIControllerAdded takes it.
                    RequestAIController();
                    return;
                }

                spawnPoint.AssignController(controller);
            }

            public void SetControllerTarget(Vector2 target)
            {

            }

            public void SetControllerArea(Rect area)
            {

            }

            protected void OnControllerAdded(TankPlayerController controller)
            {
                // Only the first controller added becomes the local user; later ones are ignored
                // until it is removed.
                if (localUserController != null)
                {
                    return;
                }

                localUserController = controller;

                TankPlayerTeam.TankPlayerTeamReference localTeam = localUserController.player.team;

                // Now that the local team is known, team-based pending points are matched again;
                // SoloGame points are left for OnAIControllerAdded.
                for (int i = 0; i < pendingSpawnPoints.Count; ++i)
                {
                    if (pendingSpawnPoints[i].team != AISpawnPointTeam.SoloGame)
                    {
                        TankPlayerControllerAI aiController = FindControllerForSpawnPoint(localTeam, pendingSpawnPoints[i]);
                        if (aiController == null)
                        {
                            RequestAIController();
                        }
                        else
                        {
                            AISpawnPoint spawnPoint = pendingSpawnPoints[i];
                            // The post-decrement keeps i on the element that shifted into the
                            // removed slot.
                            pendingSpawnPoints.RemoveAt(i--);
                            spawnPoint.AssignController(aiController);
                        }
                    }
                }
            }

            protected void OnControllerRemoved(TankPlayerController controller)
            {
                if (localUserController == controller)
                {
                    localUserController = null;
                }
            }

            /// <summary>
            /// Registers the new AI controller, then hands it the first pending point it may serve.
            /// With no local team, only SoloGame points qualify.
            /// </summary>
            protected void OnAIControllerAdded(TankPlayerController controller)
            {
                TankPlayerControllerAI aiController = controller as TankPlayerControllerAI;
                if (aiController != null)
                {
                    aiControllers.Add(aiController);
                }

                TankPlayerTeam.TankPlayerTeamReference localTeam;
                if (localUserController != null)
                {
                    localTeam = localUserController.player.team;
                }
                else
                {
                    localTeam = TankPlayerTeam.TankPlayerTeamReference.nullReference;
                }

                AISpawnPoint spawnPoint = null;
                for (int i = 0; i < pendingSpawnPoints.Count; ++i)
                {
                    if (!localTeam.isNullReference || pendingSpawnPoints[i].team == AISpawnPointTeam.SoloGame)
                    {
                        spawnPoint = pendingSpawnPoints[i];
                        pendingSpawnPoints.RemoveAt(i);
                        break;
                    }
                }

                if (spawnPoint == null)
                {
                    return;
                }

                if (spawnPoint.team == AISpawnPointTeam.Teammate)
                {
                    if (localTeam.full)
                    {
                        Debug.Log("Trying to add AI to full player team");
                        return;
                    }
                    aiController.player.JoinTeam(localTeam);
                }

                // An Enemy point moves the AI off the local team, into the first other team with
                // room, or into a newly created team when none has room.
                if (spawnPoint.team == AISpawnPointTeam.Enemy && aiController.player.team == localTeam)
                {
                    TankPlayerTeam.TankPlayerTeamReference enemyTeam = TankPlayerTeam.TankPlayerTeamReference.nullReference;

                    for (int i = 0; i < TankPlayerTeam.teamsListCount; ++i)
                    {
                        TankPlayerTeam.TankPlayerTeamReference teamItem = TankPlayerTeam.GetTeamsListItem(i);

                        if (!(teamItem == localTeam) && !teamItem.full)
                        {
                            enemyTeam = teamItem;
                            break;
                        }
                    }

                    if (enemyTeam.isNullReference)
                    {
                        aiController.player.CreateTeam();
                    }
                    else
                    {
                        aiController.player.JoinTeam(enemyTeam);
                    }
                }

                spawnPoint.AssignController(aiController);
            }

            protected void OnAIControllerRemoved(TankPlayerController controller)
            {
                TankPlayerControllerAI aiController = controller as TankPlayerControllerAI;
                if (aiController != null)
                {
                    aiControllers.Remove(aiController);
                }
            }

            /// <summary>
            /// A controller qualifies only if its player has no tank. For a Teammate point it must
            /// share the given team, for an Enemy point it must not, and any other point accepts
            /// either. The first match in registration order wins.
            /// </summary>
            protected TankPlayerControllerAI FindControllerForSpawnPoint(TankPlayerTeam.TankPlayerTeamReference team, AISpawnPoint spawnPoint)
            {
                for (int i = 0; i < aiControllers.Count; ++i)
                {
					bool hasNoTank = aiControllers[i].player.tank.isNullReference;
					bool isTeamMemberWithValidTeam = team == aiControllers [i].player.team
					                                 && spawnPoint.team != AISpawnPointTeam.Enemy;
					bool isOther = !(team == aiControllers [i].player.team)
					               && spawnPoint.team != AISpawnPointTeam.Teammate;
					bool isValidController = hasNoTank && (isTeamMemberWithValidTeam || isOther);
					if (isValidController) {
						return aiControllers[i];
					}
                }

                return null;
            }

            protected void RequestAIController()
            {
                TankPlayer.CreateLocalPlayer();
            }
        }

        private static Statics _statics;
        /// <summary>
        /// Counts live spawn points, so the shared Statics is released only when the last one is
        /// destroyed.
        /// </summary>
        private static int _instanceCount;

        public TankComponents.Settings.Tank tankType;
        /// <summary>
        /// Values of zero or less skip the forced level-up in AssignController.
        /// </summary>
        public int level = -1;
        public TankPlayerControllerAI controller { get; protected set; }
        public AISpawnPointTeam team;
        public string playerName;
        public bool spawnOnAwake;

        /// <summary>
        /// Null until a local user controller has been reported.
        /// </summary>
        protected TankPlayerController _localUserController { get { return _statics.localUserController; } }

        protected void Awake()
        {
            if (_statics == null)
            {
                _statics = new Statics();
            }
            ++_instanceCount;
        }

        protected IEnumerator Start()
        {
            // Waits one frame so the request runs after the first-frame Awake and Start calls of
            // the other scene objects.
            yield return 0;

            if (spawnOnAwake)
            {
                RequestController();
            }
        }

        /// <summary>
        /// The last spawn point being destroyed tears down the shared state for all of them. The next
        /// Awake creates it again.
        /// </summary>
        protected void OnDestroy()
        {
            if (--_instanceCount <= 0 && _statics != null)
            {
                _statics.OnDestroy();
                _statics = null;
            }
        }

        public void RequestController()
        {
            _statics.AssignAIControllerToSpawnPoint(this);
        }

        protected virtual void AssignController(TankPlayerControllerAI controller)
        {
            this.controller = controller;
            this.controller.player.tankSettings = tankType;
            // A SoloGame point can reach this line before the local user controller exists, and
            // then no target player is set.
            if (_statics.localUserController != null)
            {
                this.controller.targetPlayer = _statics.localUserController.player;
            }
            this.controller.player.SetName(playerName);
            this.controller.player.SpawnTank((Vector2)transform.position, true);
            // The handler below drops this subscription and the controller reference when the tank
            // is destroyed by a player.
            this.controller.player.onTankDestroyedByPlayer += OnControllerTankDestroyedByPlayer;
            if (level > 0) 
            {
                this.controller.tank.ForceLevelUp(level);
            }
        }

        protected void OnControllerTankDestroyedByPlayer(DestroyedPlayerTankInfo info)
        {
            // The controller stays in the shared pool and can be matched again once its player has
            // no tank.
            controller.player.onTankDestroyedByPlayer -= OnControllerTankDestroyedByPlayer;
            controller = null;
        }
    }
}

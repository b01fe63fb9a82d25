/*
 * Runs one scene's network world as a scene singleton and drives every networked subsystem through
 * Unity's lifecycle. Awake sets the dynamic object cap and initializes the transport with the
 * server's player limit. It then notifies the string registry and the core world object
 * subsystems. Start notifies the gameplay systems and warms shaders. Each frame, Update ticks
 * projectiles and network ids in an order that depends on whether this peer is the server, then
 * runs the shared gameplay ticks, and LateUpdate hands off to NetworkWorldId. OnDestroy tells
 * every notified subsystem that the world is gone.
 */
using UnityEngine;
using Game;
using Utilities.Singletons;
using Utilities.Networking;
using Game.TankComponents;

namespace Utilities.Networking
{
    public class NetworkWorld : SingletonMonoBehaviourScene<NetworkWorld>
    {
        public const int dynamicObjectIdBits = 12;//up to 4096 dynamic objects per world
        public const string dynamicObjectsDirectory = "NetworkWorldObjects";

        /// <summary>
        /// Seconds that recycleable objects wait before activating or deactivating, unless they are
        /// local authority or locally owned, in which case the wait is zero.
        /// </summary>
        public float clientPlaybackDelay;

        public int pingUpdateInterval;

        public NetworkWorldId.NetworkWorldCenterProviderInternal centerProvider { get; protected set; }

        public int maxDynamicObjects { get; protected set; }

        // Context:
        // Network
        //
        // API:
        // Awake
        #region Creation
        #region Monobehaviour
        protected override void Awake()
        {
            // NetworkWorldStringRegistry reads NetworkWorld.instance.maxDynamicObjects while this
            // method is still running, so the base singleton setup and the cap assignment must
            // both come before that call.
            base.Awake();

            // Read from the same GameObject; it stays null if no such component is attached.
            centerProvider = GetComponent<NetworkWorldId.NetworkWorldCenterProviderInternal>();

            // The cap is one below the maximum that BitUtilities reports for dynamicObjectIdBits;
            // the string and user id registries created below are sized from it.
            maxDynamicObjects = BitUtilities.GetMaxValueForBits(dynamicObjectIdBits) - 1;

            NetworkTransportManager.instance.Initialize(TankPartyServerVars.vars.maxPlayers, TankPartyServerVars.vars);
        
            // string registry
            NetworkWorldStringRegistry.OnNetworkWorldCreated();

            // network world objects
            NetworkWorldId.OnNetworkWorldCreated();
            // Only the core object subsystems are notified during Awake; always-visible objects
            // and the gameplay types wait for Start.
            NetworkWorldDynamicMonoBehaviour.OnNetworkWorldCreated();
            NetworkWorldStaticMonoBehaviour.OnNetworkWorldCreated();
            NetworkWorldConnectionVisibleMonoBehaviour.OnNetworkWorldCreated();

            TankPlayerController.InitializeAudio();
            EffectsManager.CreateInstance();
        }
        #endregion
        #endregion

        #region Start
        #region MonoBehaviour
        protected void Start()
        {
            // Unity calls Start after Awake has run on the scene's active objects, so these
            // notifications see a world whose core subsystems already exist.
            NetworkWorldAlwaysVisibleMonoBehaviour.OnNetworkWorldCreated();
            ObjectiveIndicator<TankObjectiveIndicator>.OnNetworkWorldCreated();
            ObjectiveIndicator<ControlPointObjectiveIndicator>.OnNetworkWorldCreated();
            SpawnPoint.OnNetworkWorldCreated();
            TankPlayerController.OnNetworkWorldCreated();
            TankPlayerTeam.OnNetworkWorldCreated();
            TankPlayer.OnNetworkWorldCreated();
            ConveyorBelt.OnNetworkWorldCreated();
            PressureSwitch.OnNetworkWorldCreated();
            BuffVolume.OnNetworkWorldCreated();
            DamageVolume.OnNetworkWorldCreated();
            Tank.OnNetworkWorldCreated();
            PlayerTank.OnNetworkWorldCreated();
            Projectile.OnNetworkWorldCreated();

            // Compiling every shader up front avoids a stall the first time each one is used in
            // play.
            Shader.WarmupAllShaders();
        }
        #endregion
        #endregion

        // Context:
        // Network
        //
        // API:
        // Destroy
        #region Destruction
        #region MonoBehaviour
        protected override void OnDestroy()
        {
            // Every subsystem that was notified in Awake or Start is notified again here,
            // including those created in Start; the string registry also unsubscribes from the
            // transport's connection events.
            base.OnDestroy();

            // string registry
            NetworkWorldStringRegistry.OnNetworkWorldDestroyed();

            // network world objects
            NetworkWorldId.OnNetworkWorldDestroyed();
            NetworkWorldDynamicMonoBehaviour.OnNetworkWorldDestroyed();
            NetworkWorldStaticMonoBehaviour.OnNetworkWorldDestroyed();
            NetworkWorldAlwaysVisibleMonoBehaviour.OnNetworkWorldDestroyed();
            NetworkWorldConnectionVisibleMonoBehaviour.OnNetworkWorldDestroyed();
            ObjectiveIndicator<TankObjectiveIndicator>.OnNetworkWorldDestroyed();
            ObjectiveIndicator<ControlPointObjectiveIndicator>.OnNetworkWorldDestroyed();
            SpawnPoint.OnNetworkWorldDestroyed();
            TankPlayerController.OnNetworkWorldDestroyed();
            TankPlayer.OnNetworkWorldDestroyed();
            ConveyorBelt.OnNetworkWorldDestroyed();
            PressureSwitch.OnNetworkWorldDestroyed();
            BuffVolume.OnNetworkWorldDestroyed();
            DamageVolume.OnNetworkWorldDestroyed();
            TankPlayerTeam.OnNetworkWorldDestroyed();
            Tank.OnNetworkWorldDestroyed();
            PlayerTank.OnNetworkWorldDestroyed();
            Projectile.OnNetworkWorldDestroyed();
        }
        #endregion
        #endregion

        // Context:
        // Network
        //
        // API:
        // Update
        #region Update
        #region Monobehaviour
        protected void Update()
        {
            // The server updates projectiles before the network id update, while a client runs the
            // id update first; the rest of the tick is the same on both sides.
            if(NetworkTransportManager.instance.isServer)
            {
                Projectile.UpdateProjectiles();
                NetworkWorldId.OnNetworkWorldUpdate();
            }
            else
            {
                NetworkWorldId.OnNetworkWorldUpdate();
                Projectile.UpdateProjectiles();
            }

            // These shared gameplay ticks run after both projectiles and ids have been updated on
            // either side.
            Tank.UpdateTanks();
            ConveyorBelt.UpdateConveyorBelts();
            PressureSwitch.UpdatePressureSwitches();
            BuffVolume.UpdateBuffVolumes();
            DamageVolume.UpdateDamageVolumes();
            TankPlayer.UpdatePlayers();
        }
        #endregion
        #endregion

        // Context:
        // Network
        //
        // API:
        // LateUpdate
        #region LateUpdate
        #region Monobehaviour
        protected void LateUpdate()
        {
            // Gives NetworkWorldId a pass after every Update in the frame has run.
            NetworkWorldId.OnNetworkWorldLateUpdate();
        }
        #endregion
        #endregion
    }
}

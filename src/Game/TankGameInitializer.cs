/*
 * Sets up and tears down the game scene's shared resources around this object's lifetime. Awake
 * picks the server or client path, hooks client disconnects and loads avatars, static data,
 * abilities and buffs. Start initializes control points once every Awake has run. OnDestroy
 * reverses the Awake steps and unhooks the event.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Game.TankComponents.Avatar;
using Utilities.Networking;


namespace Game
{
    public class TankGameInitializer : MonoBehaviour 
    {
		public const string gameStateFilePath = "/tankparty/metrics/GameState.prom";
        protected DateTime _pauseTime;

        protected void Awake()
        {
            if (NetworkTransportManager.instance.state == NetworkTransportManagerState.Server)
            {
                // On a server whose SystemInfo reports a graphics device id of 0, the frame rate
                // is capped at 30.
                if(SystemInfo.graphicsDeviceID == 0)
                {
                    Application.targetFrameRate = 30;
                }
            }
            else
            {
                // Clients load the UI scene additively, so this scene stays loaded.
                SceneManager.LoadScene("UI", LoadSceneMode.Additive);

            }
            NetworkTransportManager.onClientDisconnected += OnClientDisconnected;

            Tank.LoadTankAvatars();

            ControlPoint.OnTankGameManagerCreated();

            // Loads static data
            StaticResource.OnTankGameManagerCreated();

            Game.TankComponents.TankAbility.LoadTankAbilities();
            Game.TankComponents.TankBuff.LoadTankBuffs();
        }

        protected void Start()
        {
            ControlPoint.InitializeControlPoints();

            if (NetworkTransportManager.instance.state == NetworkTransportManagerState.Server)
            {
                // Servers log plain messages without stack traces.
                Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
            }
        }

        protected void OnDestroy()
        {
            NetworkTransportManager.onClientDisconnected -= OnClientDisconnected;

            Tank.UnloadTankAvatars();

            ControlPoint.OnTankGameManagerDestroyed();

            StaticResource.OnTankGameManagerDestroyed();

            TankComponents.TankAbility.UnloadTankAbilities();
            TankComponents.TankBuff.UnLoadTankBuffs();
        }

        public void QuitToMenu()
        {
            UI.MenuVariableUpdater.LoadMenu();
        }

        /// <summary>
        /// A disconnect sends the client back to the menu with the error recorded, but only while
        /// the local social user is logged in.
        /// </summary>
        protected void OnClientDisconnected(string error)
        {
            if (Social.SocialUser.localUser.loggedIn) 
            {
                ClientErrorLogger.error = error;
                QuitToMenu();
            }
        }
    }
}

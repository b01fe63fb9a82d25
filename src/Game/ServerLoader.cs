/*
 * Startup for a dedicated server, with each step started from the previous step's callback. It
 * starts the backend server, fetches title data, turns that data into server settings (which also
 * picks the map), and publishes map, region and host-name tags. Only when tagging succeeds does it
 * configure the network transport on the host port and load the chosen map scene. If tagging
 * fails, the chain stops and no scene is loaded.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utilities.Networking;
using BackendPlatform.Server;

namespace Game
{
	public class ServerLoader : MonoBehaviour
	{
		private void Start ()
		{
			BackendServerAPI.StartServer (OnServerStarted);
		}

		// BackendPlatform Events
		protected void OnServerStarted (string lobbyId)
		{
			BackendServerAPI.GetTitleData (OnReceivedTitleData);
		}
		protected void OnReceivedTitleData (Dictionary<string, string> data)
		{
			// This must run before the tags are built, because it is what picks vars.map.
			TankPartyServerVars.InitializeServerVars (data);
			var tags = new Dictionary<string, string> () {
				{ "Map", TankPartyServerVars.vars.map },
				{ "CustomRegion", ServerSettingsData.ServerHostRegion },
				{ "ServerHostName", ServerSettingsData.ServerHostName }
			};
			BackendServerAPI.SetGameServerInstanceTags (tags, OnSetTags);
		}
		protected void OnSetTags (bool success)
		{
			if (!success)
				return;
			NetworkTransportManager.configuration = NetworkTransportManagerConfiguration.GetServerConfiguration (ServerSettingsData.ServerHostPort);
			SceneManager.LoadScene (TankPartyServerVars.vars.map);
		}
	}
}

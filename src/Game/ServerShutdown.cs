/*
 * Schedules a daily restart, but only on the network authority and not in Host mode. Start works
 * out the next occurrence of the configured UTC hour; with no hour configured, shutdown is pushed
 * a thousand years ahead. Update sets the instance state once fewer than deregisterBuffer seconds
 * remain, and deregisters once the time is reached. Two flags make each backend call happen only
 * once. No network state is sent.
 */
using System;
using UnityEngine;
using Utilities.Networking;
using BackendPlatform.Server;

namespace Game
{
	public class ServerShutdown : NetworkWorldAlwaysVisibleMonoBehaviour
	{
		protected void Start ()
		{
			if (!id.localAuthority)
				return;
			
			if (NetworkTransportManager.configuration.state == NetworkTransportManagerState.Host)
				return;
			
			if (string.IsNullOrEmpty (ServerSettingsData.ServerRestartTimeUTC))
			{
				// Some very far away date.
				shutdownTime = DateTime.UtcNow.AddYears (1000);
				return;
			}
			
			var now = DateTime.UtcNow;
			// The setting is parsed as an hour of the day; a value that is not a number throws
			// here. Example: with "4" at 10:30 UTC, today's 04:00 has already passed, so the
			// restart moves to 04:00 tomorrow.
			shutdownTime = new DateTime (now.Year, now.Month, now.Day, int.Parse (ServerSettingsData.ServerRestartTimeUTC), 0, 0);
			if (shutdownTime < now)
				shutdownTime = shutdownTime.AddDays (1);
		}
		protected void Update ()
		{
			if (!id.localAuthority)
				return;
			
			if (NetworkTransportManager.configuration.state == NetworkTransportManagerState.Host)
				return;
			
			var timeSpan = timeUntilShutdown;
			// With deregisterBuffer set to 60, the state call fires once, on the first frame with
			// less than 60 seconds left, ahead of deregistration.
			if (timeSpan.TotalSeconds < deregisterBuffer && !_closedServer)
			{
				_closedServer = true;
				BackendServerAPI.SetGameServerInstanceState (true);
			}
			if (timeSpan.TotalSeconds <= 0 && !_shutDownServer)
			{
				_shutDownServer = true;
				BackendServerAPI.DeregisterServer ();
			}
		}
		protected override void SerializeNetworkState (BitWriter writer, NetworkTransportConnection connection)
		{
		}
		protected override void DeserializeNetworkState (BitReader reader, float messageDelay)
		{
		}
		public DateTime shutdownTime { get; private set; }
		public TimeSpan timeUntilShutdown
		{
			get { return shutdownTime - DateTime.UtcNow; }
		}
		public float deregisterBuffer;
		protected bool _closedServer = false;
		protected bool _shutDownServer = false;
	}
}

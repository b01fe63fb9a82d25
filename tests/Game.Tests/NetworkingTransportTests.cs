// Tests of the networking area: the transport (NetworkTransportManager over the ENet replacement) between a
// server and a client process over this machine's loopback.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Game;
using Utilities.Networking;
using Xunit;

public partial class NetworkingTests
{
	/// <summary>
	/// A client runs in a process of its own, with its own engine: here its Game, Stubs and LiteNetLib are loaded
	/// again in a load context of their own, so its statics (engine, singletons, configuration) are its own.
	/// </summary>
	sealed class ClientProcess : AssemblyLoadContext
	{
		static readonly string dir = Path.GetDirectoryName (typeof (NetworkTransportManager).Assembly.Location);
		const BindingFlags statics = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;

		public ClientProcess () : base (true) { }

		protected override Assembly Load (AssemblyName name)
		{
			return name.Name == "Game" || name.Name == "Stubs" || name.Name == "LiteNetLib" ? LoadFromAssemblyPath (Path.Combine (dir, name.Name + ".dll")) : null;
		}

		Type T (string name) { return LoadFromAssemblyName (new AssemblyName (name.StartsWith ("StandIn") ? "Stubs" : "Game")).GetType (name, true); }
		public object Call (string type, string method, params object[] args) { return T (type).GetMethod (method, statics, null, Array.ConvertAll (args, a => a.GetType ()), null).Invoke (null, args); }
		public dynamic Get (string type, string property) { return T (type).GetProperty (property, statics).GetValue (null); }
		public void On (string type, string evt, Delegate handler) { T (type).GetEvent (evt).AddEventHandler (null, handler); }
		public void Frame () { Call ("StandIn.Host", "Frame"); }

		/// <summary>Starts the client's transport with a configuration made by the named factory method.</summary>
		public dynamic StartTransport (string configuration, params object[] args)
		{
			Call ("StandIn.Host", "Reset");
			T (Manager).GetProperty ("configuration", statics).SetValue (null, Call (Manager + "Configuration", configuration, args));
			dynamic manager = Get (Manager, "instance");
			manager.Initialize (4, Get ("Game.TankPartyServerVars", "vars"));
			return manager;
		}
	}

	const string Manager = "Utilities.Networking.NetworkTransportManager";

	/// <summary>Runs frames of the server (if serverRuns) and the client until done, for at most seconds.</summary>
	static void RunUntil (Func<bool> done, ClientProcess client, bool serverRuns = true, double seconds = 3)
	{
		var clock = Stopwatch.StartNew ();
		while (!done () && clock.Elapsed.TotalSeconds < seconds) {
			if (serverRuns)
				StandIn.Host.Frame ();
			client.Frame ();
			System.Threading.Thread.Sleep (2);
		}
	}

	[Fact]
	public void TransportChecksTicketsSendsServerVarsAndReportsDisconnectAndTimeout ()
	{
		StandIn.Host.Reset ();
		var client = new ClientProcess ();
		int created = 0, destroyed = 0, connected = 0;
		string disconnectError = "none";
		Action<NetworkTransportConnection> onCreated = c => created++;
		Action<NetworkTransportConnection, string> onDestroyed = (c, e) => destroyed++;
		NetworkTransportManager.onConnectionCreatedServer += onCreated;
		NetworkTransportManager.onConnectionDestroyedServer += onDestroyed;
		client.On (Manager, "onClientConnected", (Action)(() => connected++));
		client.On (Manager, "onClientDisconnected", (Action<string>)(e => disconnectError = e));
		try {
			// A server configuration on a free port: the backend checks the client's ticket and a refused one is dropped.
			int port = FreePort ();
			NetworkTransportManager.configuration = NetworkTransportManagerConfiguration.GetServerConfiguration (port);
			NetworkTransportManager.instance.Initialize (4, TankPartyServerVars.vars);
			client.StartTransport ("GetClientConfiguration", port, "127.0.0.1", "", "", "no such ticket");
			RunUntil (() => disconnectError != "none", client);
			Assert.Equal (0, created);
			Assert.Equal (0, connected);
			Assert.Null (disconnectError);

			// The local host configuration (127.0.0.1:7777) skips the ticket; the acknowledgement carries the server vars.
			StandIn.Host.Reset ();
			TankPartyServerVars.InitializeServerVars (12, 3, 7.5f);
			NetworkTransportManager.configuration = NetworkTransportManagerConfiguration.GetLocalHostConfiguration ();
			NetworkTransportManager.instance.Initialize (4, TankPartyServerVars.vars);
			dynamic manager = client.StartTransport ("GetLocalClientConfiguration");
			RunUntil (() => connected == 1, client);
			Assert.Equal (1, created);
			dynamic vars = client.Get ("Game.TankPartyServerVars", "vars");
			Assert.Equal (12, (int)vars.maxPlayers);
			Assert.Equal (3, (int)vars.maxTeams);
			Assert.Equal (7.5f, (float)vars.respawnDelay);

			// The client drops the server (its handlers pass no connection): the server hears of it.
			manager.Disconnect (null, "Leaving");
			Assert.Equal ("Leaving", disconnectError);
			RunUntil (() => destroyed == 1, client);
			Assert.Equal (1, destroyed);

			// A client whose server falls silent times out.
			client.StartTransport ("GetLocalClientConfiguration");
			RunUntil (() => connected == 2, client);
			RunUntil (() => disconnectError != "Leaving", client, false, 8);
			Assert.Equal ("Connection Timed Out", disconnectError);
		} finally {
			NetworkTransportManager.onConnectionCreatedServer -= onCreated;
			NetworkTransportManager.onConnectionDestroyedServer -= onDestroyed;
			TankPartyServerVars.InitializeServerVars ();
			client.Call ("StandIn.Host", "Reset");
			StandIn.Host.Reset ();
			client.Unload ();
		}
	}
}

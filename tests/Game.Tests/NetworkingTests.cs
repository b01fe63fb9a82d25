// Tests of the networking area (Utilities.Networking): the transport, the network world's replication and the string
// registry, between this process (server or host) and a client in a process of its own (TankClient) over loopback.
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Game;
using Game.TankComponents;
using PlayFab;
using StandIn;
using UnityEngine;
using Utilities.Networking;
using Xunit;

/// <summary>What a peer of these tests does and reads: the client's copy runs inside TankClient (see OnClient).</summary>
public static class NetworkingPeer
{
	static bool listening;
	static int connected;
	static string disconnectError = "none";

	/// <summary>Starts a client transport alone (no world): to the local host without a ticket, else to port with it.</summary>
	public static void StartTransport (int port, string ticket)
	{
		Host.Reset ();
		if (!listening) {
			listening = true;
			NetworkTransportManager.onClientConnected += () => connected++;
			NetworkTransportManager.onClientDisconnected += error => disconnectError = error;
		}
		NetworkTransportManager.configuration = ticket == null ? NetworkTransportManagerConfiguration.GetLocalClientConfiguration ()
			: NetworkTransportManagerConfiguration.GetClientConfiguration (port, "127.0.0.1", "", "", ticket);
		NetworkTransportManager.instance.Initialize (4, TankPartyServerVars.vars);
	}

	public static string Events () { return connected + " " + (disconnectError ?? "null"); }
	public static string Vars () { var vars = TankPartyServerVars.vars; return vars.maxPlayers + " " + vars.maxTeams + " " + vars.respawnDelay; }
	public static void Disconnect (string reason) { NetworkTransportManager.instance.Disconnect (null, reason); }

	/// <summary>TankWorld's resource drop prefab gets its pickup (three 100-resource pickups for 300) and timings.</summary>
	public static void SetUpDrops (float playbackDelay)
	{
		var drop = Resources.Load<ResourceDrop> ("NetworkWorldObjects/ResourceDrop");
		drop.resourceDropIncrement = 100;
		drop.radiusRange = new FloatRange (2f, 4f);
		drop.animationTimeRange = new FloatRange (0.1f, 0.1f);
		drop.duration = 100f;
		drop.dropPrefab = Host.NewPrefab ("ResourceDropItem").AddComponent<ResourceDropItem> ();
		drop.dropPrefab.rotateTransform = drop.dropPrefab.bounceTransform = drop.dropPrefab.highlightTransform = Host.NewPrefab ("Model", drop.dropPrefab.transform).transform;
		NetworkWorld.instance.clientPlaybackDelay = playbackDelay;
	}

	/// <summary>The positions of the given drops, then of every active pickup (sorted).</summary>
	public static float[] Describe (params ResourceDrop[] drops)
	{
		var items = UnityEngine.Object.FindObjectsOfType<ResourceDropItem> ().Select (i => (Vector2)i.transform.position).OrderBy (p => p.x);
		return drops.Select (d => (Vector2)d.transform.position).Concat (items).SelectMany (p => new[] { p.x, p.y }).ToArray ();
	}

	public static float[] Drops () { return Describe (UnityEngine.Object.FindObjectsOfType<ResourceDrop> ()); }
	public static int ReceivedBytesLastSecond () { return NetworkTransportManager.instance.receivedBytesLastSecond; }

	/// <summary>Reads a user id and a name per slot, as a player's state does.</summary>
	public static string ReadNames (byte[] data, int[] slots)
	{
		var reader = new BitReader (data);
		return string.Join (", ", slots.Select (slot => NetworkWorldStringRegistry.ReadUserId (reader, slot) + " " + NetworkWorldStringRegistry.ReadString (reader, slot)));
	}
}

public class NetworkingTests
{
	internal static int FreePort ()
	{
		using (var socket = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) {
			socket.Bind (new IPEndPoint (IPAddress.Loopback, 0));
			return ((IPEndPoint)socket.LocalEndPoint).Port;
		}
	}

	static T OnClient<T> (TankClient client, string method, params object[] args)
	{
		return (T)client.LoadFromAssemblyName (new AssemblyName ("Game.Tests")).GetType ("NetworkingPeer", true).GetMethod (method).Invoke (null, args);
	}

	/// <summary>Runs frames of the server (if serverRuns) and the client until done, for at most seconds.</summary>
	static void RunFor (Func<bool> done, TankClient client, bool serverRuns = true, double seconds = 3)
	{
		var clock = Stopwatch.StartNew ();
		while (!done () && clock.Elapsed.TotalSeconds < seconds) {
			if (serverRuns)
				Host.Frame ();
			client.Call ("Frame");
			System.Threading.Thread.Sleep (2);
		}
	}

	static bool Same (float[] expected, float[] actual)
	{
		return expected.Length == actual.Length && expected.Zip (actual, (e, a) => Math.Abs (e - a) < 0.1f).All (near => near);
	}

	[Fact]
	public void TransportChecksTicketsSendsServerVarsAndReportsDisconnectAndTimeout ()
	{
		Host.Reset ();
		var client = new TankClient ();
		int created = 0, destroyed = 0;
		string titleData = PlayFabSettings.TitleDataFilePath;
		Action<NetworkTransportConnection> onCreated = c => created++;
		Action<NetworkTransportConnection, string> onDestroyed = (c, e) => destroyed++;
		NetworkTransportManager.onConnectionCreatedServer += onCreated;
		NetworkTransportManager.onConnectionDestroyedServer += onDestroyed;
		Func<string> events = () => OnClient<string> (client, "Events");
		try {
			// A server configuration on a free port: the backend checks the client's ticket and a refused one is dropped.
			int port = FreePort ();
			NetworkTransportManager.configuration = NetworkTransportManagerConfiguration.GetServerConfiguration (port);
			NetworkTransportManager.instance.Initialize (4, TankPartyServerVars.vars);
			OnClient<object> (client, "StartTransport", port, "no such ticket");
			RunFor (() => events () != "0 none", client);
			Assert.Equal (0, created);
			Assert.Equal ("0 null", events ());

			// The local host configuration (127.0.0.1:7777) skips the ticket; the acknowledgement carries the server vars.
			Host.Reset ();
			TankPartyServerVars.InitializeServerVars (12, 3, 7.5f);
			NetworkTransportManager.configuration = NetworkTransportManagerConfiguration.GetLocalHostConfiguration ();
			NetworkTransportManager.instance.Initialize (4, TankPartyServerVars.vars);
			OnClient<object> (client, "StartTransport", 0, null);
			RunFor (() => events () == "1 null", client);
			Assert.Equal (1, created);
			Assert.Equal ("12 3 7.5", OnClient<string> (client, "Vars"));

			// The client drops the server (its handlers pass no connection): the server hears of it.
			OnClient<object> (client, "Disconnect", "Leaving");
			Assert.Equal ("1 Leaving", events ());
			RunFor (() => destroyed == 1, client);
			Assert.Equal (1, destroyed);

			// A client that connects while the server goes unserviced for 5.1 s (past its 5 s limit) is kept once it
			// resumes; then the server falls silent and the client times out.
			OnClient<object> (client, "StartTransport", 0, null);
			RunFor (() => false, client, false, 5.1);
			int frames = 0;
			RunFor (() => ++frames > 20, client);
			Assert.Equal ("2 1 2 Leaving", created + " " + destroyed + " " + events ());
			RunFor (() => events () != "2 Leaving", client, false, 8);
			Assert.Equal ("2 Connection Timed Out", events ());

			// Tickets checked by a backend's game: a valid one is accepted on the slot that a refused one left (the
			// stand-in frees a slot 5 s after its peer left).
			Host.Reset ();
			TankTests.StartBackend ();
			string ticket = TankTests.Ticket ("transport");
			NetworkTransportManager.configuration = NetworkTransportManagerConfiguration.GetServerConfiguration (port);
			NetworkTransportManager.instance.Initialize (4, TankPartyServerVars.vars);
			OnClient<object> (client, "StartTransport", port, "no such ticket");
			RunFor (() => false, client, true, 5.5);
			OnClient<object> (client, "StartTransport", port, ticket);
			RunFor (() => events () == "3 null", client);
			Assert.Equal ("3 3 null", created + " " + events ());
		} finally {
			PlayFabSettings.TitleDataFilePath = titleData;
			NetworkTransportManager.onConnectionCreatedServer -= onCreated;
			NetworkTransportManager.onConnectionDestroyedServer -= onDestroyed;
			TankPartyServerVars.InitializeServerVars ();
			client.Call ("Reset");
			Host.Reset ();
			client.Unload ();
		}
	}

	[Fact]
	public void WorldSendsVisibleObjectsWithStateThenTheirMessagesInOrderAfterThePlaybackDelayThenTheirRemoval ()
	{
		TankTests.WithClient (1, client => {
			NetworkingPeer.SetUpDrops (0.25f);
			OnClient<object> (client, "SetUpDrops", 0.25f);
			Func<float[]> seen = () => OnClient<float[]> (client, "Drops");
			var prefab = Resources.Load<ResourceDrop> ("NetworkWorldObjects/ResourceDrop");
			Func<Vector2, int, ResourceDrop> create = (position, resources) => {
				var created = (ResourceDrop)NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer (prefab, null, position);
				created.Drop (resources);
				return created;
			};

			// 500 drops near the players in one frame (more than one 4096-byte message holds) and one far outside the
			// client's grid range: only the near ones reach the client, where the first one's pickups land as on the
			// server once the other 499 are gone.
			var near = create (new Vector2 (5f, 5f), 300);
			var crowd = Enumerable.Range (0, 499).Select (i => create (new Vector2 (-5f, -5f), 0)).ToArray ();
			var far = create (new Vector2 (1000f, 0f), 0);
			TankTests.RunUntil (() => seen ().Length == 2 * (500 + 3), client, 30);
			Assert.Equal (2 * (500 + 3), seen ().Length);
			foreach (var drop in crowd)
				NetworkWorldDynamicMonoBehaviour.DestroyNetworkObjectServer (drop);
			TankTests.RunUntil (() => Same (NetworkingPeer.Describe (near), seen ()), client, 120);
			TankTests.RunUntil (() => false, client, 20);
			var three = NetworkingPeer.Describe (near);
			Assert.Equal (2 + 3 * 2, three.Length);
			Assert.True (Same (three, seen ()), string.Join (" ", seen ()));

			// Two pickups collected four frames apart: the client plays each back only after its playback delay
			// (15 frames), the first first.
			var items = UnityEngine.Object.FindObjectsOfType<ResourceDropItem> ();
			near.CollectItem (items[0], PlayerTank.PlayerTankReference.nullReference);
			var two = NetworkingPeer.Describe (near);
			TankTests.RunUntil (() => !Same (three, seen ()), client, 4);
			near.CollectItem (items[1], PlayerTank.PlayerTankReference.nullReference);
			var one = NetworkingPeer.Describe (near);
			TankTests.RunUntil (() => !Same (three, seen ()), client, 4);
			Assert.True (Same (three, seen ()));
			TankTests.RunUntil (() => !Same (three, seen ()), client, 60);
			Assert.True (Same (two, seen ()));
			TankTests.RunUntil (() => !Same (two, seen ()), client, 60);
			Assert.True (Same (one, seen ()));
			Assert.True (OnClient<int> (client, "ReceivedBytesLastSecond") > 0);

			// Removal reaches the client.
			int nearIndex = near.id.index, farIndex = far.id.index;
			NetworkWorldDynamicMonoBehaviour.DestroyNetworkObjectServer (near);
			TankTests.RunUntil (() => seen ().Length == 0, client, 60);
			Assert.Empty (seen ());

			// Ids are handed out lowest free first: a new drop takes the near one's id, not the far one's freed since.
			NetworkWorldDynamicMonoBehaviour.DestroyNetworkObjectServer (far);
			Host.Frame ();
			var again = create (new Vector2 (-5f, 5f), 100);
			Assert.True (nearIndex < farIndex);
			Assert.Equal (nearIndex, again.id.index);
			TankTests.RunUntil (() => Same (NetworkingPeer.Describe (again), seen ()), client, 60);
			Assert.True (Same (NetworkingPeer.Describe (again), seen ()));
		}, "world");
	}

	[Fact]
	public void StringRegistrySendsEachValueOncePerConnectionAndSlot ()
	{
		TankTests.WithClient (1, client => {
			var writer = new BitWriter (64);
			// Slots above the players' ids; the user id is the same each time.
			Func<int, string, int> send = (slot, name) => {
				int start = writer.bitIndex;
				NetworkWorldStringRegistry.WriteUserId (writer, NetworkTransportManager.instance.serverConnections[0], slot, "AB12");
				NetworkWorldStringRegistry.WriteString (writer, NetworkTransportManager.instance.serverConnections[0], slot, name);
				return writer.bitIndex - start;
			};
			int full = send (4000, "Ann");
			Assert.Equal (2, send (4000, "Ann"));
			Assert.Equal (full, send (4001, "Ann"));
			Assert.Equal (full - 64 - 8, send (4000, "Bo"));
			Assert.Equal ("AB12 Ann, AB12 Ann, AB12 Ann, AB12 Bo", OnClient<string> (client, "ReadNames", writer.buffer, new[] { 4000, 4000, 4001, 4000 }));

			// The client leaves and joins again: its new connection is sent the values anew.
			var left = NetworkTransportManager.instance.serverConnections[0];
			client.Call ("Start", NetworkTransportManager.configuration.port, TankTests.Ticket ("registry"), PlayFabSettings.StateFilePath);
			TankTests.RunUntil (() => NetworkTransportManager.instance.serverConnections.Count == 1 && NetworkTransportManager.instance.serverConnections[0] != left, client);
			writer = new BitWriter (64);
			Assert.Equal (full - 8, send (4000, "Bo"));
			Assert.Equal ("AB12 Bo", OnClient<string> (client, "ReadNames", writer.buffer, new[] { 4000 }));
		}, "registry");
	}
}

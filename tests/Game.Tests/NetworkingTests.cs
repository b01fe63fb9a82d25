// Tests of the networking area (Utilities.Networking): the string registry here; the transport between a
// server and a client over this machine's loopback in NetworkingTransportTests.cs.
using System;
using System.Net;
using System.Net.Sockets;
using Utilities.Networking;
using Xunit;

public partial class NetworkingTests
{
	static int FreePort ()
	{
		using (var socket = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) {
			socket.Bind (new IPEndPoint (IPAddress.Loopback, 0));
			return ((IPEndPoint)socket.LocalEndPoint).Port;
		}
	}

	[Fact]
	public void StringRegistrySendsEachValueOncePerConnectionAndSlot ()
	{
		StandIn.Host.Reset ();
		// Two server connections (peers of a host dialling two silent local ports), each read by its own client.
		var host = new ENet.Host ();
		host.Create (null, 2);
		Func<NetworkTransportConnection> connect = () => {
			var address = new ENet.Address ();
			address.SetHost ("127.0.0.1");
			address.Port = (ushort)FreePort ();
			return new NetworkTransportConnection (host.Connect (address), null, null);
		};
		var connections = new[] { connect (), connect () };
		var names = new NetworkStringRegistry (8);
		var userIds = new NetworkLongRegistry (8);
		var writers = new[] { new BitWriter (64), new BitWriter (64) };
		foreach (var connection in connections) {
			names.AddConnection (connection);
			userIds.AddConnection (connection);
		}
		Func<int, int, string, long, int> send = (to, slot, name, userId) => {
			int start = writers[to].bitIndex;
			names.WriteValue (writers[to], connections[to], slot, name);
			userIds.WriteValue (writers[to], connections[to], slot, userId);
			return writers[to].bitIndex - start;
		};
		int full = send (0, 3, "Ann", 0xAB12);
		Assert.Equal (2, send (0, 3, "Ann", 0xAB12));
		Assert.Equal (full, send (1, 3, "Ann", 0xAB12));
		Assert.Equal (full, send (0, 4, "Ann", 0xAB12));
		Assert.Equal (full - 64 - 8, send (0, 3, "Bo", 0xAB12));

		var clientNames = new NetworkStringRegistry (8);
		var clientUserIds = new NetworkLongRegistry (8);
		var reader = new BitReader (writers[0].buffer);
		foreach (var expected in new[] { Tuple.Create (3, "Ann"), Tuple.Create (3, "Ann"), Tuple.Create (4, "Ann"), Tuple.Create (3, "Bo") }) {
			Assert.Equal (expected.Item2, clientNames.ReadValue (reader, expected.Item1));
			Assert.Equal (0xAB12, clientUserIds.ReadValue (reader, expected.Item1));
		}
		host.Dispose ();
	}
}

// Stand-in for ENet-CSharp (the C# binding of the native ENet reliable-UDP library): the members the game's
// transport calls, handing on to the NuGet package LiteNetLib. LiteNetLib runs in manual mode, so that, as
// with ENet, nothing is received, sent, acknowledged or timed out except inside Host.Service and Host.Flush.
// It needs no Library.Initialize call.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using LiteNetLib;

namespace ENet
{
	public enum EventType
	{
		None = 0,
		Connect = 1,
		Disconnect = 2,
		Receive = 3,
		Timeout = 4
	}

	[Flags]
	public enum PacketFlags
	{
		None = 0,
		Reliable = 1 << 0,
		Unsequenced = 1 << 1
	}

	public struct Address
	{
		IPAddress ip;

		public ushort Port { get; set; }

		/// <summary>Takes an IP address or resolves a host name; false when it resolves to nothing.</summary>
		public bool SetHost (string hostName)
		{
			if (IPAddress.TryParse (hostName, out ip))
				return true;
			try {
				IPAddress[] addresses = Dns.GetHostAddresses (hostName);
				ip = addresses.Length > 0 ? addresses[0] : null;
			} catch (SocketException) {
				ip = null;
			}
			return ip != null;
		}

		internal IPEndPoint EndPoint { get { return new IPEndPoint (ip ?? IPAddress.Loopback, Port); } }
	}

	public struct Packet : IDisposable
	{
		internal byte[] data;
		internal PacketFlags flags;

		public int Length { get { return data == null ? 0 : data.Length; } }

		public void Create (byte[] data, PacketFlags flags)
		{
			Create (data, data.Length, flags);
		}

		/// <summary>Copies the first length bytes, as ENet does, so the caller may reuse its buffer.</summary>
		public void Create (byte[] data, int length, PacketFlags flags)
		{
			this.data = new byte[length];
			Buffer.BlockCopy (data, 0, this.data, 0, length);
			this.flags = flags;
		}

		public void CopyTo (byte[] destination)
		{
			Buffer.BlockCopy (data, 0, destination, 0, data.Length);
		}

		public void Dispose ()
		{
			data = null;
		}
	}

	public struct Event
	{
		internal Event (EventType type, Peer peer, Packet packet)
		{
			Type = type;
			Peer = peer;
			Packet = packet;
		}

		public EventType Type { get; private set; }
		public Peer Peer { get; private set; }
		public Packet Packet { get; private set; }
	}

	public struct Peer
	{
		readonly NetPeer peer;
		readonly Host host;

		internal Peer (NetPeer peer, Host host)
		{
			this.peer = peer;
			this.host = host;
		}

		/// <summary>The peer's slot on its host; freed slots are given to later peers.</summary>
		public uint ID { get { return (uint)peer.Id; } }
		public uint RoundTripTime { get { return (uint)peer.RoundTripTime; } }

		/// <summary>Reliable packets arrive once and in order, unsequenced ones maybe not at all, others in order or not at all.</summary>
		public bool Send (byte channelID, ref Packet packet)
		{
			if (peer == null || peer.ConnectionState != ConnectionState.Connected || packet.data == null)
				return false;
			DeliveryMethod method = (packet.flags & PacketFlags.Reliable) != 0 ? DeliveryMethod.ReliableOrdered
				: (packet.flags & PacketFlags.Unsequenced) != 0 ? DeliveryMethod.Unreliable : DeliveryMethod.Sequenced;
			peer.Send (packet.data, 0, packet.data.Length, channelID, method);
			return true;
		}

		/// <summary>Graceful: both ends get a Disconnect event.</summary>
		public void Disconnect (uint data)
		{
			if (peer != null)
				host.manager.DisconnectPeer (peer);
		}

		/// <summary>Immediate: the remote end gets a Disconnect event, this end none.</summary>
		public void DisconnectNow (uint data)
		{
			if (peer == null)
				return;
			host.silenced.Add (peer);
			host.manager.DisconnectPeer (peer);
		}

		/// <summary>
		/// ENet drops a peer whose packets go unanswered past timeoutMinimum once the retry limit is spent, which on
		/// a short round trip comes to timeoutMinimum; LiteNetLib keeps one silence limit for its whole host.
		/// </summary>
		public void Timeout (uint timeoutLimit, uint timeoutMinimum, uint timeoutMaximum)
		{
			host.manager.DisconnectTimeout = (int)timeoutMinimum;
		}

		/// <summary>LiteNetLib has no send throttle to configure.</summary>
		public void ConfigureThrottle (uint interval, uint acceleration, uint deceleration)
		{
		}
	}

	public class Host : IDisposable, INetEventListener
	{
		internal NetManager manager;
		internal HashSet<NetPeer> silenced = new HashSet<NetPeer> ();
		readonly Queue<Event> events = new Queue<Event> ();
		readonly Stopwatch clock = new Stopwatch ();
		int peerLimit;

		public void Create ()
		{
			Create (null, 1);
		}

		/// <summary>With an address the host listens on its port (every local interface); without one it only connects out.</summary>
		public void Create (Address? address, int peerLimit)
		{
			this.peerLimit = peerLimit;
			manager = new NetManager (this);
			manager.StartInManualMode (address.HasValue ? address.Value.Port : 0);
			clock.Start ();
		}

		public Peer Connect (Address address)
		{
			return new Peer (manager.Connect (address.EndPoint, ""), this);
		}

		/// <summary>LiteNetLib has no bandwidth limit to set.</summary>
		public void SetBandwidthLimit (uint incomingBandwidth, uint outgoingBandwidth)
		{
		}

		/// <summary>Receives and sends, then hands out the next event; waits up to timeout ms for one. Returns 1 with an event, else 0.</summary>
		public int Service (int timeout, out Event @event)
		{
			Stopwatch waited = Stopwatch.StartNew ();
			while (events.Count == 0) {
				Pump ();
				if (events.Count > 0 || waited.ElapsedMilliseconds >= timeout)
					break;
				System.Threading.Thread.Sleep (1);
			}
			if (events.Count == 0) {
				@event = default (Event);
				return 0;
			}
			@event = events.Dequeue ();
			return 1;
		}

		/// <summary>Sends what is queued now.</summary>
		public void Flush ()
		{
			if (manager != null)
				Pump ();
		}

		/// <summary>Drops every peer without telling it, as ENet does.</summary>
		public void Dispose ()
		{
			if (manager != null)
				manager.Stop (false);
			manager = null;
			events.Clear ();
		}

		/// <summary>
		/// A step is charged at most half the silence limit, so that a long pause of the host times out no peer
		/// by itself: one accepted or heard from in the receive just before is kept, a silent one times out later.
		/// </summary>
		void Pump ()
		{
			manager.PollEvents ();
			manager.ManualUpdate (Math.Min (clock.ElapsedMilliseconds, manager.DisconnectTimeout / 2));
			clock.Restart ();
		}

		#region LiteNetLib events
		void INetEventListener.OnConnectionRequest (ConnectionRequest request)
		{
			if (manager.ConnectedPeersCount < peerLimit)
				request.Accept ();
			else
				request.Reject ();
		}

		void INetEventListener.OnPeerConnected (NetPeer peer)
		{
			events.Enqueue (new Event (EventType.Connect, new Peer (peer, this), default (Packet)));
		}

		void INetEventListener.OnPeerDisconnected (NetPeer peer, DisconnectInfo disconnectInfo)
		{
			if (silenced.Remove (peer))
				return;
			bool timedOut = disconnectInfo.Reason == DisconnectReason.Timeout || disconnectInfo.Reason == DisconnectReason.ConnectionFailed;
			events.Enqueue (new Event (timedOut ? EventType.Timeout : EventType.Disconnect, new Peer (peer, this), default (Packet)));
		}

		void INetEventListener.OnNetworkReceive (NetPeer peer, NetPacketReader reader, byte channelNumber, DeliveryMethod deliveryMethod)
		{
			Packet packet = new Packet ();
			packet.data = reader.GetRemainingBytes ();
			reader.Recycle ();
			events.Enqueue (new Event (EventType.Receive, new Peer (peer, this), packet));
		}

		void INetEventListener.OnNetworkError (IPEndPoint endPoint, SocketError socketError)
		{
		}

		void INetEventListener.OnNetworkReceiveUnconnected (IPEndPoint remoteEndPoint, NetPacketReader reader, UnconnectedMessageType messageType)
		{
			reader.Recycle ();
		}

		void INetEventListener.OnNetworkLatencyUpdate (NetPeer peer, int latency)
		{
		}

		void INetEventListener.OnMessageDelivered (NetPeer peer, object userData)
		{
		}

		void INetEventListener.OnNtpResponse (LiteNetLib.Utils.NtpPacket packet)
		{
		}

		void INetEventListener.OnPeerAddressChanged (NetPeer peer, IPEndPoint previousAddress)
		{
		}
		#endregion
	}
}

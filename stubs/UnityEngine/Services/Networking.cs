// Stand-in for the engine's old low-level transport (UNET LLAPI), used only by a debug traffic monitor:
// hosts get ids, nothing is sent or received (every receive reports Nothing). The game's real
// networking goes through ENet.
namespace UnityEngine.Networking
{
	public enum QosType { Unreliable = 0, Reliable = 2 }

	public enum NetworkError { Ok = 0 }

	public enum NetworkEventType { DataEvent = 0, ConnectEvent = 1, DisconnectEvent = 2, Nothing = 3 }

	public class ConnectionConfig
	{
		byte _channels;

		public byte AddChannel (QosType value) { return _channels++; }
	}

	public class HostTopology
	{
		public HostTopology (ConnectionConfig defaultConfig, int maxDefaultConnections) { }
	}

	public sealed class NetworkTransport
	{
		static int _hosts;

		public static int AddHost (HostTopology topology) { return _hosts++; }
		public static int AddHost (HostTopology topology, int port) { return _hosts++; }

		public static NetworkEventType Receive (out int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
		{
			hostId = -1;
			return ReceiveFromHost (hostId, out connectionId, out channelId, buffer, bufferSize, out receivedSize, out error);
		}

		public static NetworkEventType ReceiveFromHost (int hostId, out int connectionId, out int channelId, byte[] buffer, int bufferSize, out int receivedSize, out byte error)
		{
			connectionId = channelId = receivedSize = 0;
			error = (byte)NetworkError.Ok;
			return NetworkEventType.Nothing;
		}
	}
}

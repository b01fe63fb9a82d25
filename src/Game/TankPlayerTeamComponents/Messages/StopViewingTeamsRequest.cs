/*
 * Transport message with no payload, so its arrival alone is the signal. The callback given to the
 * constructor receives the message and the sending connection.
 */
namespace Game.TankPlayerTeamComponents.Messages
{
	using System;
	using Utilities.Networking;

	[NetworkTransportMessage(NetworkDeliveryType.ReliableSequenced)]
	public class StopViewingTeamsRequest : NetworkTransportMessageReceiveServerSingleton<StopViewingTeamsRequest>
	{
		public StopViewingTeamsRequest(Action<StopViewingTeamsRequest, NetworkTransportConnection> readCallback) : base(readCallback)
		{
		}

		protected override void WriteValues(BitWriter writer, NetworkTransportConnection connection)
		{

		}
		protected override void ReadValues(BitReader reader, NetworkTransportConnection connection)
		{

		}
	}
}

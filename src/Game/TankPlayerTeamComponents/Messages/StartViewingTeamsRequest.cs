/*
 * Transport message with no payload, so its arrival alone is the signal. The callback given to the
 * constructor receives the message and the sending connection.
 */
namespace Game.TankPlayerTeamComponents.Messages
{
	using System;
	using Utilities.Networking;

	[NetworkTransportMessage(NetworkDeliveryType.ReliableSequenced)]
	public class StartViewingTeamsRequest : NetworkTransportMessageReceiveServerSingleton<StartViewingTeamsRequest>
	{
		public StartViewingTeamsRequest(Action<StartViewingTeamsRequest, NetworkTransportConnection> readCallback) : base(readCallback)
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

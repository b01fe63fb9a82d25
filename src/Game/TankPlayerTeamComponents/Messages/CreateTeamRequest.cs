/*
 * Transport-level message whose only payload is a team name string. The callback passed to the
 * constructor receives the message and the connection it came from.
 */
namespace Game.TankPlayerTeamComponents.Messages
{
	using System;
	using Utilities.Networking;

	[NetworkTransportMessage(NetworkDeliveryType.ReliableSequenced)]
	public class CreateTeamRequest : NetworkTransportMessageReceiveServerSingleton<CreateTeamRequest>
	{
		public string teamName = null;

		public CreateTeamRequest(Action<CreateTeamRequest, NetworkTransportConnection> readCallback) : base(readCallback)
		{
		}

		protected override void WriteValues(BitWriter writer, NetworkTransportConnection connection)
		{
			writer.Write(teamName);
		}
		protected override void ReadValues(BitReader reader, NetworkTransportConnection connection)
		{
			teamName = reader.ReadString();
		}
	}
}

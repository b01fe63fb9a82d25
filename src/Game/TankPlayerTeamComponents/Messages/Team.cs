namespace Game.TankPlayerTeamComponents.Messages
{
	using UnityEngine;
	using Utilities.Networking;

	/// <summary>
	/// Announces a team reference to all remote copies, with no playback delay.
	/// </summary>
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
	public class Team : NetworkWorldIdMessage<Team>
	{
		public TankPlayerTeam.TankPlayerTeamReference team;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			TankPlayerTeam.SerializeTankPlayerTeamReference(writer, team);
		}
		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			team = TankPlayerTeam.DeserializeTankPlayerTeamReference(reader);
		}

		protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
		{
			//Don't delay the playback of this message: the authority may immediately request joining the team
			//which will fail if not enough time goes by between messages.
			return 0.0f;
		}
	}
}

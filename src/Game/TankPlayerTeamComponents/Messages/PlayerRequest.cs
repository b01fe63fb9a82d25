/*
 * Message to the local authority with no payload bytes. Writing only logs, and the receiver sets
 * player from the sending connection through TankPlayer.GetTankPlayerForConnection, not from
 * message data.
 */
namespace Game.TankPlayerTeamComponents.Messages
{
	using UnityEngine;
	using TankPlayerComponents;
	using Utilities.Networking;

	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.LocalAuthority, NetworkDeliveryType.ReliableSequenced)]
	public class PlayerRequest : NetworkWorldIdMessage<PlayerRequest>
	{
		public TankPlayer player = null;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			Debug.Log("Writing Data");
		}
		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			player = TankPlayer.GetTankPlayerForConnection(connection);
		}
	}
}

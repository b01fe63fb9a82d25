/*
 * Message from the remote authority to all peers that carries a single locked flag as a bool.
 */
namespace Game.TankPlayerTeamComponents.Messages
{
	using UnityEngine;
	using Utilities.Networking;

	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
	public class Locked : NetworkWorldIdMessage<Locked>
	{
		public bool locked = false;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			writer.Write(locked);
		}
		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			locked = reader.ReadBool();
		}
	}
}

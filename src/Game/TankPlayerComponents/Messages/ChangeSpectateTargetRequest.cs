/*
 * Message routed to the local authority. The sender sets idIndex, which is written with
 * NetworkWorldId.SerializeIdIndex. The receiver reads a reference into id with
 * NetworkWorldId.DeserializeReference.
 */
namespace Game.TankPlayerComponents.Messages
{
	using Game.TankPlayerTeamComponents;
	using UnityEngine;
	using Utilities.Networking;

	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.LocalAuthority, NetworkDeliveryType.ReliableSequenced)]
	public class ChangeSpectateTargetRequest : NetworkWorldIdMessage<ChangeSpectateTargetRequest>
	{
		public int idIndex;
		public NetworkWorldId id;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			NetworkWorldId.SerializeIdIndex(writer, idIndex);
		}
		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			id = NetworkWorldId.DeserializeReference(reader);
		}
	}
}

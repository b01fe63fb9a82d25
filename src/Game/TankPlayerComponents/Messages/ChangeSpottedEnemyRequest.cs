namespace Game.TankPlayerComponents.Messages
{
	using UnityEngine;
	using Utilities.Networking;

	/// <summary>
	/// Sends the spotted-enemy flag to the authority; playback is immediate.
	/// </summary>
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.LocalAuthority, NetworkDeliveryType.ReliableSequenced)]
	public class ChangeSpottedEnemyRequest : NetworkWorldIdMessage<ChangeSpottedEnemyRequest>
	{
		public bool spottedEnemy = false;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			writer.Write(spottedEnemy);
		}
		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			spottedEnemy = reader.ReadBool();
		}

		protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
		{
			//Don't delay the playback of this message: the authority may immediately request changing the spotted
			//enemy state which will fail if not enough time goes by between messages.
			return 0.0f;
		}
	}
}

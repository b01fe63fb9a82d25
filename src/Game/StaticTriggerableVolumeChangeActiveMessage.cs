/*
 * Network message carrying a new active flag and the responsible player for a world object,
 * delivered reliably and in sequence. Only active and player are written to the stream;
 * changeActiveTime is rebuilt on receipt.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
	public class StaticTriggerableVolumeChangeActiveMessage : NetworkWorldIdMessage<StaticTriggerableVolumeChangeActiveMessage>
	{
		public bool active;
		public TankPlayer.TankPlayerReference player;
		public float changeActiveTime;
		
		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			writer.Write(active);
			TankPlayer.SerializeTankPlayerReference(writer, player);
		}
		
		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			active = reader.ReadBool();
			player = TankPlayer.DeserializeTankPlayerReference(reader);
            // The sender's change time is estimated by subtracting the reported delay from local
            // time. For example, 10.2 now with a delay of 0.15 gives 10.05.
            changeActiveTime = Time.time - messageDelay;
		}
		
		protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
		{
			// No playback delay is requested for this message.
			return 0f;
		}
	}
}

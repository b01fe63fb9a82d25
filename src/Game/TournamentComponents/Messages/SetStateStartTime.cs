/*
 * Message with no payload: its arrival and timing are the whole signal. Tournament uses this type
 * for both phase restarts and tournament finishes. The playback delay is zero.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game.TournamentComponents.Messages
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
	public class SetStateStartTime : NetworkWorldIdMessage<SetStateStartTime>
	{
		//NetworkWorldIdMessage
		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection) { }
		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay) { }
		protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler) { return 0f; }
	}
}

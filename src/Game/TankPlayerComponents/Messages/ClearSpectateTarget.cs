/*
 * Message with no payload, sent from the remote authority to the local owner. Its arrival alone is
 * the signal, and GetMessagePlaybackDelay holds it back by
 * NetworkWorld.instance.clientPlaybackDelay.
 */
namespace Game.TankPlayerComponents.Messages
{
	using UnityEngine;
	using Utilities.Networking;

	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_LocalOwner, NetworkDeliveryType.ReliableSequenced)]
	public class ClearSpectateTarget : NetworkWorldIdMessage<ClearSpectateTarget>
	{
		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{

		}
		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{

		}

		protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
		{
			//Delay to match playback delay of spectate target changes.
			return NetworkWorld.instance.clientPlaybackDelay;
		}
	}
}

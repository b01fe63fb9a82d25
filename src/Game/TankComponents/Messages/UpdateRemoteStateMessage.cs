/*
 * Sends the authoritative position, heading and velocity to the local owner as five full floats,
 * read back in the same order.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game.TankComponents.Messages
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_LocalOwner, NetworkDeliveryType.ReliableSequenced)]
	public class UpdateRemoteStateMessage : NetworkWorldIdMessage<UpdateRemoteStateMessage>
	{
		public Vector2 position;
		public Quaternion rotation;
		public Vector2 velocity;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			writer.Write(position.x);
			writer.Write(position.y);
			// Only the z Euler angle is kept, because ReadData rebuilds a pure z rotation; any x
			// or y tilt is lost.
			writer.Write((float)rotation.eulerAngles.z);
			writer.Write(velocity.x);
			writer.Write(velocity.y);
		}

		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			position = new Vector2(reader.ReadFloat(), reader.ReadFloat());
			rotation = Quaternion.Euler(0, 0, reader.ReadFloat());
			velocity = new Vector2(reader.ReadFloat(), reader.ReadFloat());
		}
	}
}

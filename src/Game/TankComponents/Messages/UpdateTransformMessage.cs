/*
 * Streams a tank's position, body rotation and aim rotation to remote owners over unreliable
 * delivery, so any single update may be lost. Position goes through the base class helpers, which
 * receive the connection.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game.TankComponents.Messages
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_RemoteOwner, NetworkDeliveryType.Unreliable)]
	public class UpdateTransformMessage : NetworkWorldIdMessage<UpdateTransformMessage>
	{
		public Vector2 position;
		public Quaternion rotation;
		public Quaternion aimRotation;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			WritePosition(writer, connection, position);
			// Only the z angle of each rotation is sent and rebuilt with Quaternion.Euler(0, 0,
			// z), so these are flat 2D turns.
			writer.WriteRotation(rotation.eulerAngles.z);
			writer.WriteRotation(aimRotation.eulerAngles.z);
		}

		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			position = ReadPosition(reader);
			rotation = Quaternion.Euler(0, 0, reader.ReadRotation());
			aimRotation = Quaternion.Euler(0, 0, reader.ReadRotation());
		}
	}
}

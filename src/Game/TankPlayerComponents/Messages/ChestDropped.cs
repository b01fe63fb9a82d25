namespace Game.TankPlayerComponents.Messages
{
	using UnityEngine;
	using TankComponents.Settings;
	using TankPlayerComponents;
	using Drops;
	using Utilities.Networking;

	/// <summary>
	/// Sent only to the owning client, which may act on the chest right away.
	/// </summary>
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_LocalOwner, NetworkDeliveryType.ReliableSequenced)]
	public class ChestDropped : NetworkWorldIdMessage<ChestDropped>
	{
		public Chest chest;
		public TankTier tier;
		public Vector2 position;
		public int slotIndex;
		public bool locked;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			// The chest and its tier are written together; Read returns the tier through the out
			// parameter.
			Drop<Chest>.Write(writer, chest, tier);

			// Full floats, read back in the same x-then-y order.
			writer.Write(position.x);
			writer.Write(position.y);

			// Signed width derived from 4, so slot values must fit that range on both sides.
			writer.Write(slotIndex, BitUtilities.GetBitsForValue(4), true);

			writer.Write(locked);
		}
		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			chest = Drop<Chest>.Read(reader, out tier);

			position = new Vector2(reader.ReadFloat(), reader.ReadFloat());

			slotIndex = reader.ReadInt(BitUtilities.GetBitsForValue(4), true);

			locked = reader.ReadBool();
		}

		protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
		{
			//Don't delay the playback of this message: the authority may immediately request to
			//open the chest which will fail if not enough time goes by between messages.
			return 0.0f;
		}
	}
}

/*
 * Network message naming the tank that collected a dropped item and that item's slot index in its
 * ItemDrop, delivered reliably and in sequence.
 */
using Utilities.Networking;
using Game.TankComponents;

namespace Game
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
	public class ItemDropItemCollectedMessage : NetworkWorldIdMessage<ItemDropItemCollectedMessage>
	{
		public PlayerTank.PlayerTankReference tank;
		public byte index;	
		
		/// <summary>
		/// Writes the tank reference, then the index; ReadData must read them in the same order.
		/// </summary>
		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			PlayerTank.PlayerTankReference.SerializeTankReference(writer, tank);
			writer.Write(index);
		}

		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			tank = PlayerTank.PlayerTankReference.DeserializeTankReference(reader);
			index = reader.ReadByte();
		}
	}
}

/*
 * Tells the local owner that a weapon spawned a networked object, carrying validation data for
 * that object and the index of the weapon. The validation data is read first. The index width is
 * then derived from the receiver's weapon collection, which must match the sender's.
 */
using Utilities.Networking;

namespace Game.TankComponents.Messages
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_LocalOwner, NetworkDeliveryType.ReliableSequenced)]
	public class WeaponSpawnedItemMessage : NetworkWorldIdMessage<WeaponSpawnedItemMessage>
	{
		public WeaponCollection							weaponCollection;
		public NetworkWorldDynamicMonoBehaviourValidationData	validationData;

		public int										weaponIndex;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			NetworkWorldDynamicMonoBehaviourValidationData.SerializeNetworkWorldDynamicObjectValidationData(writer, validationData);
			writer.Write(weaponIndex, BitUtilities.GetBitsForValue(weaponCollection.weapons));
		}

		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			validationData = NetworkWorldDynamicMonoBehaviourValidationData.DeserializeNetworkWorldDynamicObjectValidationData(reader);
			weaponIndex = reader.ReadInt(BitUtilities.GetBitsForValue(weaponCollection.weapons));
		}
	}
}

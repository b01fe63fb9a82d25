/*
 * Sends a weapon's network state to the local owner, followed by the weapon index.
 * WeaponNetworkState handles its own format. The index width comes from weaponCollection.weapons,
 * so both sides need the same collection assigned before reading.
 */
using Utilities.Networking;

namespace Game.TankComponents.Messages
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_LocalOwner, NetworkDeliveryType.ReliableSequenced)]
	public class WeaponStateMessage : NetworkWorldIdMessage<WeaponStateMessage>
	{
		public WeaponCollection weaponCollection;

		public WeaponNetworkState state;
		public int weaponIndex;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			WeaponNetworkState.Serialize(writer, state);
			writer.Write(weaponIndex, BitUtilities.GetBitsForValue(weaponCollection.weapons));
		}

		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			state = WeaponNetworkState.Deserialize(reader);
			weaponIndex = reader.ReadInt(BitUtilities.GetBitsForValue(weaponCollection.weapons));
		}
	}
}

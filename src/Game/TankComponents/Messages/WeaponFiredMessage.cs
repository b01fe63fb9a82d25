/*
 * Tells remote owners which weapon and muzzle fired, packed into only as many bits as the weapon
 * collection needs. Both ends must hold matching weapon collections, because the bit widths come
 * from them.
 */
using Utilities.Networking;

namespace Game.TankComponents.Messages
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_RemoteOwner, NetworkDeliveryType.Unreliable)]
	public class WeaponFiredMessage : NetworkWorldIdMessage<WeaponFiredMessage>
	{
		public WeaponCollection		weaponCollection;

		public int					weaponIndex;
		public int					muzzleIndex;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			writer.Write(weaponIndex, BitUtilities.GetBitsForValue(weaponCollection.weapons));
			writer.Write(muzzleIndex, BitUtilities.GetBitsForValue(weaponCollection[weaponIndex].avatar.muzzles.Length), true);
		}

		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			weaponIndex = reader.ReadInt(BitUtilities.GetBitsForValue(weaponCollection.weapons));
			// The muzzle width depends on the weapon just read, so weaponIndex must be read first.
			muzzleIndex = reader.ReadInt(BitUtilities.GetBitsForValue(weaponCollection[weaponIndex].avatar.muzzles.Length), true);
		}
	}
}

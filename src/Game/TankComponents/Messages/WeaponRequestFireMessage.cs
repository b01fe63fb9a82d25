/*
 * Asks the local authority to fire a weapon, carrying aim angle, hold time, shot number and weapon
 * index. The index width comes from the settings' weapon count, which both sides must share.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game.TankComponents.Messages
{
	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.LocalAuthority, NetworkDeliveryType.ReliableSequenced)]
	public class WeaponRequestFireMessage : NetworkWorldIdMessage<WeaponRequestFireMessage>
	{
		public WeaponCollection		weaponCollection;

		public float				aimRotation;
		public int					weaponIndex;

		public float				holdTime;
		public int					shotNumber;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			writer.WriteRotation(aimRotation, 9, true);

			// Hold time goes as whole milliseconds in a ushort. For example, 1.2345 s becomes 1235
			// and reads back as 1.235 s; anything above 65.535 s does not fit.
			writer.Write((ushort)Mathf.RoundToInt(holdTime * 1000));
			// The shot number is cut to 16 bits on the wire.
			writer.Write((ushort)shotNumber);

			writer.Write(weaponIndex, BitUtilities.GetBitsForValue(weaponCollection.settings.weapons.Length), true);
		}

		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			aimRotation = reader.ReadRotation(9, true);

			holdTime = reader.ReadUShort() * .001f;
			shotNumber = reader.ReadUShort();

			weaponIndex = reader.ReadInt(BitUtilities.GetBitsForValue(weaponCollection.settings.weapons.Length), true);
		}
	}
}

/*
 * Message routed to the local authority that sends an upgrade level as an unsigned field. The
 * field width is the bit count BitUtilities gives for 10, so levels must fit that width, and the
 * reader uses the same width and sign flag.
 */
namespace Game.TankPlayerComponents.Messages
{
	using UnityEngine;
	using Utilities.Networking;

	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.LocalAuthority, NetworkDeliveryType.ReliableSequenced)]
	public class ChangeTankUpgradeLevelRequest : NetworkWorldIdMessage<ChangeTankUpgradeLevelRequest>
	{
		public int upgradeLevel = 0;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			writer.Write(upgradeLevel, BitUtilities.GetBitsForValue(10), false);
		}
		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			upgradeLevel = reader.ReadInt(BitUtilities.GetBitsForValue(10), false);
		}
	}
}

/*
 * Message routed to the local authority that carries a Tank settings value. Writing and reading
 * both go through Tank's own settings methods, so the two must stay in step.
 */
namespace Game.TankPlayerComponents.Messages
{
	using UnityEngine;
	using Utilities.Networking;
	using TankComponents.Settings;

	[NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.LocalAuthority, NetworkDeliveryType.ReliableSequenced)]
	public class ChangeTankSettingsRequest : NetworkWorldIdMessage<ChangeTankSettingsRequest>
	{
		public Tank settings;

		protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
		{
			Tank.WriteTankSettings(writer, settings);
		}
		protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
		{
			settings = Tank.ReadTankSettings(reader);
		}
	}
}

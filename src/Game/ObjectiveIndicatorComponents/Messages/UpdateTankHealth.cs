using Utilities.Networking;

namespace Game.ObjectiveIndicatorComponents.Messages
{
    /// <summary>
    /// Sent to all clients; the health is expected to lie from 0 to 1.
    /// </summary>
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
    public class UpdateTankHealth : NetworkWorldIdMessage<UpdateTankHealth>
    {
        //data
        public float normalizedHealth;

        //methods
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            // The 1 is the maximum value used for quantizing into 8 bits, and the read side must
            // pass the same values.
            writer.Write(normalizedHealth, 1.0f, 8, false);
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            normalizedHealth = reader.ReadFloat(1.0f, 8, false);
        }
    }
}

/*
 * Tells peers whether a door's highlights should flash, as a single bit with reliable, sequenced
 * delivery; the door offsets the flash by how long the message took.
 */
namespace Game
{
    using UnityEngine;
    using Utilities.Networking;

    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
    public class DoorSetFlashingMessage : NetworkWorldIdMessage<DoorSetFlashingMessage>
    {
        public bool flashing;

        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            writer.Write(this.flashing);
        }

        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            this.flashing = reader.ReadBool();
        }

        protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
        {
            // Zero playback delay lets the handler apply the message as soon as it can; the door
            // itself subtracts the elapsed time.
            return 0f;
        }
    }
}

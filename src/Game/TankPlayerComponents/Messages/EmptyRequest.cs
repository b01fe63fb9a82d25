/*
 * Sends a request with no payload to the LocalAuthority recipient, so only its arrival on the
 * target object carries meaning.
 */
using Utilities.Networking;

namespace Game.TankPlayerComponents.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.LocalAuthority, NetworkDeliveryType.ReliableSequenced)]
    public class EmptyRequest : NetworkWorldIdMessage<EmptyRequest>
    {
        //methods
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
        }

        /// <summary>
        /// Returning zero means this request is not held back by a playback delay, unlike
        /// SetSpectateTarget, which uses the world's clientPlaybackDelay.
        /// </summary>
        protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
        {
            return 0.0f;
        }
    }
}

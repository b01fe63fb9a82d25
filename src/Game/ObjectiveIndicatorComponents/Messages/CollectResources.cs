/*
 * Has an empty payload, so the message's arrival is its whole content. It goes unreliably to
 * RemoteAuthority_All recipients, so a lost copy is never seen.
 */
using Utilities.Networking;

namespace Game.ObjectiveIndicatorComponents.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.Unreliable)]
    public class CollectResources : NetworkWorldIdMessage<CollectResources>
    {
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
        }
    }
}

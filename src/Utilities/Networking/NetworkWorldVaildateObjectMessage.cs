/*
 * A message that carries one validation data value, delivered reliable sequenced to the
 * RemoteAuthority_LocalOwner recipient type. Reading and writing both go through that data type's
 * own serializer pair. The playback delay is a fixed -1.
 */
using UnityEngine;

namespace Utilities.Networking
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_LocalOwner, NetworkDeliveryType.ReliableSequenced)]
    public class NetworkWorldVaildateObjectMessage : NetworkWorldIdMessage<NetworkWorldVaildateObjectMessage>
    {
        public NetworkWorldDynamicMonoBehaviourValidationData validationData;

        #region NetworkWorldIdMessage
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            // Must mirror the deserializer called in ReadData, field for field.
            NetworkWorldDynamicMonoBehaviourValidationData.SerializeNetworkWorldDynamicObjectValidationData(writer, validationData);
        }

        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            validationData = NetworkWorldDynamicMonoBehaviourValidationData.DeserializeNetworkWorldDynamicObjectValidationData(reader);
        }

        protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
        {
            // Every handler receives the same -1 here.
            return -1f;
        }
        #endregion
    }
}

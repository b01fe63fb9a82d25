/*
 * Tells RemoteAuthority_LocalOwner recipients which object to spectate and at what normalized
 * distance. The target is written as a NetworkWorldId reference that may be null. Unlike the other
 * messages here that override the delay, its playback delay comes from the scene's NetworkWorld
 * singleton.
 */
using Utilities.Networking;
using Utilities.Singletons;

namespace Game.TankPlayerComponents.Messages
{
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_LocalOwner, NetworkDeliveryType.ReliableSequenced)]
    public class SetSpectateTarget : NetworkWorldIdMessage<SetSpectateTarget>
    {
        //constants
        const int normalizedDistanceBits = 7;

        //data
        public ISpectateTarget target;
        /// <summary>
        /// Quantized into normalizedDistanceBits (7) bits with a max of 1.0 and no sign argument,
        /// and writer and reader share the same constant.
        /// </summary>
        public float normalizedDistance;

        //methods
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            //write reference
            NetworkWorldId.SerializeReference(writer, target != null ? target.id : null);

            //write normalized distance
            writer.Write(normalizedDistance, max: 1.0f, bits: normalizedDistanceBits);
        }
        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            //read reference
            NetworkWorldId referencedId = NetworkWorldId.DeserializeReference(reader);
            // A null reference gives a null target, and so does an object that does not implement
            // ISpectateTarget, because of the as cast.
            target = referencedId != null ? referencedId.networkObject as ISpectateTarget : null;

            //read normalized distance
            normalizedDistance = reader.ReadFloat(max: 1.0f, bits: normalizedDistanceBits);
        }

        protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
        {
            // The NetworkWorld singleton must exist in the scene whenever this delay is queried.
            return SingletonMonoBehaviourScene<NetworkWorld>.instance.clientPlaybackDelay;
        }
    }
}

/*
 * Base for pooled messages tied to a networked object; it stamps each received message with the
 * time it was created and the time it should be played back. Subclasses supply WriteData and
 * ReadData, and Write and Read wrap them. Read sets both timestamps only after ReadData returns.
 */
using Utilities.Recycling;
using Utilities.Extensions;
using UnityEngine;
using Utilities;


namespace Utilities.Networking
{
    public abstract class NetworkWorldIdMessage<T> : RecycleableObject<T> where T : NetworkWorldIdMessage<T>
    {
        public float creationTime { get; protected set; }
        public float playbackTime { get; protected set; }


        public void OnAdd(NetworkWorldObjectMessageRecipientType recipientType)
        {
        }

        public void Write(BitWriter writer, NetworkWorldIdMessageHandler handler, NetworkTransportConnection connection)
        {
            WriteData(writer, connection);
        }

        protected abstract void WriteData(BitWriter writer, NetworkTransportConnection connection);

        public void Read(BitReader reader, NetworkWorldIdMessageHandler handler, NetworkTransportConnection connection, float messageDelay)
        {
            ReadData(reader, connection, messageDelay);
            // Example: at Time.time 10 with messageDelay 0.1, creationTime is 9.9, and a playback
            // delay of 0.2 puts playbackTime at 10.1.
            creationTime = Time.time - messageDelay;
            playbackTime = creationTime + GetMessagePlaybackDelay(handler);
        }

        protected abstract void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay);

        protected virtual float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
        {
            if (handler.recipientType == NetworkWorldObjectMessageRecipientType.Self)
            {
                // messages for self are played back immediately
                return 0f;
            }
            if (handler.networkMonoBehaviour.localOwner)
            {
                // messages destined for objects with a local owner are not delayed
                return 0f;
            }
            // Any other message waits the world's clientPlaybackDelay after its creation time.
            return NetworkWorld.instance.clientPlaybackDelay;
        }
        
        /// <summary>
        /// Position encoding is handed to NetworkWorldId; writing takes the connection, but reading
        /// does not.
        /// </summary>
        protected void WritePosition(BitWriter writer, NetworkTransportConnection connection, Vector2 position)
        {
            NetworkWorldId.WritePosition(writer, connection, position);
        }

        protected Vector2 ReadPosition(BitReader reader)
        {
            return NetworkWorldId.ReadPosition(reader);
        }
    }
}

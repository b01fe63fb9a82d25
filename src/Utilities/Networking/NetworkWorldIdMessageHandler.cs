/*
 * Queues outgoing messages of one type for a networked object and reads incoming ones into a
 * single recycler. Because both kinds share that recycler, hasQueuedMessages and
 * ClearQueuedMessages cover received messages as well as queued ones. QueueMessage activates a
 * message and flags the owner as having messages to send. WriteMessages serialises the active
 * list, and ReadMessages rebuilds messages from a stream with a cap per call.
 */
using Utilities.Recycling;
using Utilities.Extensions;
using System;
using UnityEngine;
using System.Reflection;
using Utilities;


namespace Utilities.Networking
{
    public abstract class NetworkWorldIdMessageHandler<T> : NetworkWorldIdMessageHandler where T : NetworkWorldIdMessage<T>, new()
    {
        /// <summary>
        /// ReadMessages disconnects as soon as this many have been read in one call, so at most 79
        /// are accepted without a disconnect.
        /// </summary>
        private const int _maxReceivedMessages = 80;

        protected ObjectRecycler<T> _recycler;

        protected Action<T> _onMessageCreated;


        public override bool hasQueuedMessages { get { return _recycler.firstActiveNode != null; } }


        public NetworkWorldIdMessageHandler(NetworkWorldId networkMonoBehaviour, Action<T> onMessageCreated)
            : base(networkMonoBehaviour)
        {
            _recycler = new ObjectRecycler<T>(0, maxObjectCount: 200);
            _onMessageCreated = onMessageCreated;
        }

        /// <summary>
        /// Each message is followed by one continuation bit. Three messages give message, true,
        /// message, true, message, false, and an empty list writes nothing.
        /// </summary>
        public override void WriteMessages(BitWriter writer, NetworkTransportConnection connection)
        {
            var node = _recycler.firstActiveNode;
            while (node != null)
            {
                node.Value.Write(writer, this, connection);
                node = node.Next;
                writer.Write(node != null);
            }
        }

        public override void ClearQueuedMessages()
        {
            _recycler.DeactivateAll();
        }

        public override void ReadMessages(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            float epoch = Time.time - messageDelay;

            var node = _recycler.lastActiveNode;
            // Finds the newest active message created at or before this batch's epoch, or null if
            // there is none, and passes it to ActivateObject.
            while (node != null && node.Value.creationTime > epoch)
            {
                node = node.Previous;
            }

            int messagesReceived = 0;
            // As a do-while loop, it always reads at least one message before checking a
            // continuation bit.
            do
            {
                var message = _recycler.ActivateObject(node);
                // The callback runs before Read, so it sees the message before its data is filled
                // in.
                if (_onMessageCreated != null)
                {
                    _onMessageCreated(message);
                }
                message.Read(reader, this, connection, messageDelay);
                
                // Each later message in the batch is activated with the previous message's node.
                node = message.node;
                ++messagesReceived;
                if (messagesReceived >= _maxReceivedMessages)
                {
                    NetworkTransportManager.instance.Disconnect(connection, "Exceeded Received Message Limit");
                    return;
                }
            } while (reader.ReadBool());
        }

        public T QueueMessage()
        {
            // Flags the owner so that it knows this handler has something to write.
            networkMonoBehaviour.hasQueuedMessages = true;
            var message = _recycler.ActivateObject();
            if (_onMessageCreated != null)
            {
                _onMessageCreated(message);
            }
            return message;
        }

        protected override NetworkWorldObjectMessageAttribute GetMessageAttribute()
        {
            var attribute = Attribute.GetCustomAttribute(typeof(T), typeof(NetworkWorldObjectMessageAttribute)) as NetworkWorldObjectMessageAttribute;
            if (attribute == null)
            {
                Debug.LogError($"No message attribute on message type: {typeof(T)}");
                return null;
            }
            return attribute;
        }
    }
}

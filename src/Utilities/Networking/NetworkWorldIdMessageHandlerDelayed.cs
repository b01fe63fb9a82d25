/*
 * Plays queued messages one by one once each reaches its playback time, then returns them to the
 * pool. Each message is passed to the callback together with how late it is. Local recipient
 * messages play on the next replay, whatever their time. For any other recipient type, reading
 * messages triggers an immediate replay, so messages already due play at once and later ones wait
 * for a following replay.
 */
using System.Collections.Generic;
using Utilities.Recycling;
using UnityEngine;

namespace Utilities.Networking
{
    public class NetworkWorldIdMessageHandlerDelayed<T> : NetworkWorldIdMessageHandler<T>
        where T : NetworkWorldIdMessage<T>, new()
    {
        protected System.Action<T, float> _onMessageReceived;
        public NetworkWorldIdMessageHandlerDelayed(NetworkWorldId networkMonoBehaviour, System.Action<T, float> onMessageReceived) :
            base(networkMonoBehaviour, null)
        {
            _onMessageReceived = onMessageReceived;
        }

        public NetworkWorldIdMessageHandlerDelayed(NetworkWorldId networkMonoBehaviour, System.Action<T, float> onMessageReceived, System.Action<T> onMessageCreated) :
            base(networkMonoBehaviour, onMessageCreated)
        {
            _onMessageReceived = onMessageReceived;
        }

        #region NetworkWorldIdMessageHandler
        public override void ReadMessages(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            base.ReadMessages(reader, connection, messageDelay);

            // Local messages are not replayed here, so they wait for the next explicit
            // ReplayMessages call.
            if(recipientType != NetworkWorldObjectMessageRecipientType.Local)
            {
                ReplayMessages();
            }
        }

        public override void ReplayMessages()
        {
            LinkedListNode<T> node = _recycler.firstActiveNode;
            LinkedListNode<T> next;
            while (node != null)
            {
                // The next node is saved before the current message may be deactivated, so the
                // walk continues even if the node leaves the active list.
                next = node.Next;

                if(recipientType == NetworkWorldObjectMessageRecipientType.Local ||
                    node.Value.playbackTime <= Time.time)
                {
                    if (_onMessageReceived != null)
                    {
                        // The second argument is the lateness: with Time.time 10.5 and
                        // playbackTime 10.2 it is 0.3. A Local message whose playback time is
                        // still ahead gets 0 instead of a negative value.
                        _onMessageReceived(node.Value, Mathf.Max(Time.time - node.Value.playbackTime, 0f));
                    }

                    _recycler.DeactivateObject(node.Value);
                }

                node = next;
            }
        }
        #endregion
    }
}

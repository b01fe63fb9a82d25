/*
 * Smooths values between queued snapshots. Each replay first drops every message whose successor's
 * playback time has passed. The earliest remaining message is then the left sample and the one
 * after it is the right sample. Both are handed to the callback with the ratio of the current time
 * between their playback times. Messages are kept, not consumed, until a newer one becomes due.
 */
using System.Collections.Generic;
using Utilities.Recycling;
using UnityEngine;

namespace Utilities.Networking
{
    public class NetworkWorldIdMessageHandlerInterpolated<T> : NetworkWorldIdMessageHandler<T>
        where T : NetworkWorldIdMessage<T>, new()
    {
        protected System.Action<T, T, float> _interpolationCallback;
        public NetworkWorldIdMessageHandlerInterpolated(NetworkWorldId networkMonoBehaviour, System.Action<T, T, float> interpolationCallback) :
            base(networkMonoBehaviour, null)
        {
            _interpolationCallback = interpolationCallback;
        }

        public NetworkWorldIdMessageHandlerInterpolated(NetworkWorldId networkMonoBehaviour, System.Action<T, T, float> interpolationCallback, System.Action<T> onMessageCreated) :
            base(networkMonoBehaviour, onMessageCreated)
        {
            _interpolationCallback = interpolationCallback;
        }

        #region NetworkWorldIdMessageHandler
        public override void ReplayMessages()
        {
            // With nothing queued, the callback is not called at all.
            if(_recycler.activeObjects == 0)
            {
                return;
            }

            // Each node whose time has come removes its predecessor, so only the newest due
            // message survives. With times 1, 2, 3 and Time.time 2.5, the message at 1 is dropped
            // and 2 and 3 remain.
            for(LinkedListNode<T> node = _recycler.firstActiveNode.Next; node != null; node = node.Next)
            {
                // remove lO 
                if (node.Value.playbackTime <= Time.time)
                {
                    _recycler.DeactivateObject(node.Previous.Value);
                }
            }

            if (_interpolationCallback != null)
            {
                T lO = _recycler.firstActiveObject;
                // With a single message there is no right sample, so rO is null and the ratio is
                // 0.
                T rO = _recycler.firstActiveNode.Next == null ? null : _recycler.firstActiveNode.Next.Value;

                // InverseLerp clamps to 0..1. Continuing the example, InverseLerp(2, 3, 2.5) gives
                // 0.5.
                float lRatio = rO == null ? 0f : Mathf.InverseLerp(lO.playbackTime, rO.playbackTime, Time.time);

                _interpolationCallback(lO, rO, lRatio);
            }
        }
        #endregion
    }
}

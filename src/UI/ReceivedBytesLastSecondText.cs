/*
 * A UI Text that, in play mode, mirrors the transport manager's received-bytes-last-second count.
 */
using UnityEngine;
using UnityEngine.UI;
using Utilities.Networking;
using Utilities.Singletons;

namespace UI
{
    public class ReceivedBytesLastSecondText : Text
    {
        protected int _receivedBytesLastSecond;
        protected void LateUpdate()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            // The text is rewritten only when the cached count differs from the manager's current
            // value.
            if (_receivedBytesLastSecond != SingletonMonoBehaviour<NetworkTransportManager>.instance.receivedBytesLastSecond)
            {
                _receivedBytesLastSecond = SingletonMonoBehaviour<NetworkTransportManager>.instance.receivedBytesLastSecond;
                text = _receivedBytesLastSecond.ToString();
            }
        }
    }
}

/*
 * A UI Text showing the connection state in play mode. It shows "Server" on the server and "No
 * Connection" when there is no client connection. Otherwise it shows the ping as "PNG: <value>",
 * rebuilding the string only when the ping changes.
 */
using UnityEngine;
using UnityEngine.UI;
using Utilities.Networking;
using Utilities.Singletons;

namespace UI
{
    public class PingText : Text
    {
        /// <summary>
        /// Last ping written into the text, compared each frame to skip formatting.
        /// </summary>
        private int _ping;

        protected void LateUpdate()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            // The server check comes first, so a server always shows "Server" whatever its client
            // connection holds.
            if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer)
            {
                if (text != "Server")
                {
                    text = "Server";
                }

                return;
            }
            else if (SingletonMonoBehaviour<NetworkTransportManager>.instance.clientConnection == null)
            {
                if (text != "No Connection")
                {
                    text = "No Connection";
                }

                return;
            }

            // Unchanged ping, e.g. 45 then 45 again, returns before the format call.
            if (_ping == SingletonMonoBehaviour<NetworkTransportManager>.instance.clientConnection.ping)
            {
                return;
            }

            _ping = SingletonMonoBehaviour<NetworkTransportManager>.instance.clientConnection.ping;
            text = string.Format("PNG: {0}", _ping);
        }
    }
}

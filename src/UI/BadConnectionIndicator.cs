/*
 * Shows or hides an indicator object each frame from the client connection's ping. The indicator
 * is hidden when there is no client connection.
 */
using UnityEngine;
using Utilities.Networking;
using Utilities.Singletons;

namespace UI
{
    public class BadConnectionIndicator : MonoBehaviour
    {
        [Header("Indicator Settings")]
        public GameObject indicator;
        [Header("Ping Settings")]
        public int minimumPing = 200;

        protected void LateUpdate()
        {
            bool showIndicator;

            if (SingletonMonoBehaviour<NetworkTransportManager>.instance.clientConnection == null)
            {
                showIndicator = false;
            }
            else
            {
                // The comparison is strict: with the default of 200, a ping of exactly 200 keeps
                // the indicator hidden and 201 shows it.
                showIndicator = SingletonMonoBehaviour<NetworkTransportManager>.instance.clientConnection.ping > minimumPing;
            }

            // SetActive is called only when the wanted state differs, so a steady state makes no
            // call.
            if (indicator.activeSelf != showIndicator)
            {
                indicator.gameObject.SetActive(showIndicator);
            }
        }
    }
}

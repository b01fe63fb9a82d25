/*
 * Declares a serializable per-channel delivery type and an asset holding the player limit;
 * maxServerVersionLength is 1 << 3, which is 8.
 */
using UnityEngine;

namespace Utilities.Networking
{
    [System.Serializable]
    public class NetworkTransportManagerChannelSettings
    {
        public NetworkDeliveryType type;
    }
    
    [CreateAssetMenu(fileName = "Network Transport Manager Settings", menuName = "Network Transport Manager Settings")]
    public class NetworkTransportManagerSettings : ScriptableObject
    {
        public const int maxServerVersionLengthBits = 3;
        public const int maxServerVersionLength = 1 << maxServerVersionLengthBits;
        
        public int maxPlayers;
    }
}

using UnityEngine;

namespace Utilities.Networking
{
    /// <summary>
    /// Gives the world position a connection looks at, which centres what it is sent.
    /// </summary>
    public interface INetworkWorldPositionProvider
    {
        Vector2 GetPositionForConnection(NetworkTransportConnection connection);
    }
}

namespace Utilities.Networking
{
    /// <summary>
    /// Makes the objects it is added to visible to the connections it accepts.
    /// </summary>
    public interface INetworkWorldConnectionVisibilityProvider
    {
        bool IsConnectionVisible(NetworkTransportConnection connection);
    }
}

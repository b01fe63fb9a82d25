namespace Utilities.Networking
{
    /// <summary>
    /// Listener added to a dynamic network object.
    /// </summary>
    public interface INetworkWorldDynamicObjectListener
    {
    }
}

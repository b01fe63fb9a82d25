namespace Utilities.Networking.Internal
{
    /// <summary>
    /// Whether this side reads or writes a message type.
    /// </summary>
    public enum NetworkTransportMessageState
    {
        Read,
        Write
    }
}

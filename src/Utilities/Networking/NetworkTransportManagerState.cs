namespace Utilities.Networking
{
    /// <summary>
    /// Role of the NetworkTransportManager; Unknown is the value of an unset configuration.
    /// </summary>
    public enum NetworkTransportManagerState
    {
        Unknown,
        Client,
        Server,
        Host
    }
}

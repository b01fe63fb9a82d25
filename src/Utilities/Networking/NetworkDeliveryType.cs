namespace Utilities.Networking
{
    /// <summary>
    /// How a message travels: ReliableSequenced arrives once and in order, Unreliable may be lost.
    /// </summary>
    public enum NetworkDeliveryType
    {
        ReliableSequenced,
        Unreliable
    }
}

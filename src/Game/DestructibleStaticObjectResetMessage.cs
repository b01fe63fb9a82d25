/*
 * Carries no payload; the receiver rebuilds when the reset began from how long the message spent
 * in transit.
 */
namespace Game
{
    using UnityEngine;
    using Utilities.Networking;
    
    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
    public class DestructibleStaticObjectResetMessage : NetworkWorldIdMessage<DestructibleStaticObjectResetMessage>
    {
        // 
        // PROPERTIES
        // 
        
        public float resetTime;
        
        // 
        // METHODS
        // 
        
        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
        }

        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            // resetTime is backdated by the transit delay, e.g. arrival at 10.3 s after 0.3 s
            // gives 10.0, and the reset handler shortens its resetDelay by that elapsed time.
            this.resetTime = Time.time - messageDelay;
        }
    }
}

namespace Game
{
    using UnityEngine;
    using Utilities.Networking;

    [NetworkWorldObjectMessage(NetworkWorldObjectMessageRecipientType.RemoteAuthority_All, NetworkDeliveryType.ReliableSequenced)]
    public class DestructibleStaticObjectDamageMessage : NetworkWorldIdMessage<DestructibleStaticObjectDamageMessage>
    {
        // 
        // PROPERTIES
        // 

        // works for now, but should really be computed automatically
        public int healthBits;

        public TankPlayer.TankPlayerReference player;

        public float damagedTime;

        public int health;

        // whether the damage was applied as a prediction or not 
        public bool predicted;

        // 
        // METHODS
        // 

        protected override void WriteData(BitWriter writer, NetworkTransportConnection connection)
        {
            TankPlayer.SerializeTankPlayerReference(writer, this.player);
            writer.Write(this.health, this.healthBits);

            // damagedTime is not written; the receiver rebuilds it from the delivery delay.
            writer.Write(this.predicted);
        }

        protected override void ReadData(BitReader reader, NetworkTransportConnection connection, float messageDelay)
        {
            this.player = TankPlayer.DeserializeTankPlayerReference(reader);
            this.health = reader.ReadInt(this.healthBits);

            this.predicted = reader.ReadBool();

            // the damaged time is based on the amount of time it took the message to arrive
            this.damagedTime = Time.time - messageDelay;
        }

        protected override float GetMessagePlaybackDelay(NetworkWorldIdMessageHandler handler)
        {
            // 0 basically allows the message to be handled as soon as possible as long as the process time is not much greater than the network timestep
            // this allows the destructible objects (that have queued damage messages) to process the messages ASAP  
            return 0;
        }
    }
}

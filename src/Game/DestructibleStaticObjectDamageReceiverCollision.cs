/*
 * Reports a collision flag for a destructible object chosen only by its GameObject's physics
 * layer; the player argument is not consulted.
 */
namespace Game
{
    using UnityEngine;
    
    public class DestructibleStaticObjectDamageReceiverCollision : DamageReceiverCollision<DestructibleStaticObject>
    {
        public override DamageReceiverCollisionFlags GetCollisionFlags(TankPlayer.TankPlayerReference player)
        {
            var flags = DamageReceiverCollisionFlags.None;
            
            // The layer numbers are fixed here, so moving these objects to other layers changes
            // the result; any layer other than 15, 17 or 18 yields None.
            switch (this.gameObject.layer)
            {
                case 15:
                    flags = DamageReceiverCollisionFlags.StaticResource;
                    break;
                case 17:
                    flags = DamageReceiverCollisionFlags.DestructibleBarrier;
                    break;
                case 18:
                    flags = DamageReceiverCollisionFlags.DestructibleExplosive;
                    break;
            }

            return flags;
        }
    }
}

/*
 * Projectile version of the team-material node. It closes the generic base over Projectile and
 * IProjectileEventListener and implements the listener interface itself. Every projectile event
 * handler is a virtual stub that returns false and leaves its ref arguments unchanged.
 * GetEventListener hands back this component, so the node is its own registered listener.
 */
using UnityEngine;
using Utilities;

namespace Game
{
    [AddComponentMenu("Projectile Nodes/Set Team Material")]
    public class SetTeamMaterial : SetTeamMaterial<Projectile, IProjectileEventListener>, IProjectileEventListener
    {
        /// <summary>
        /// Per-step updates are switched off for this listener.
        /// </summary>
        public StepUpdatesType stepUpdatesType => StepUpdatesType.Off;

        /// <summary>
        /// No collision flags are set, so no damage-receiver collision category is requested.
        /// </summary>
        public DamageReceiverCollisionFlags damageReceiverCollisionFlags => 0x0;

        /// <summary>
        /// Virtual so a subclass can override only the events it needs; the others stay as
        /// false-returning stubs.
        /// </summary>
        public virtual bool OnUpdated(float time, ref Vector3 position, ref Vector2 velocity, ref float rotation)
        {
            return false;
        }

        public virtual bool OnHitWall(Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
        {
            return false;
        }

        public virtual bool OnHitDamageReceiverCollision(DamageReceiverCollision collision, Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
        {
            return false;
        }

        public virtual bool OnHitTank(Game.TankComponents.Tank tank, Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
        {
            return false;
        }

        public virtual bool OnDamaged(TankPlayer.TankPlayerReference player, int amount)
        {
            return false;
        }

        public virtual bool OnHitDoor(Vector2 point, Vector2 normal, ref Vector2 velocity, ref float rotation)
        {
            return false;
        }

        /// <summary>
        /// Returning this component makes the node its own listener, so the stubs above are the
        /// handlers used for it.
        /// </summary>
        protected override IProjectileEventListener GetEventListener()
        {
            return this;
        }
    }
}

/*
 * Gives a projectile a circular, kinematic collider that other shots can hit, and decides for each
 * attacking player whether a hit counts. Each projectile owns two of these, on layers 20 and 21. A
 * layer test picks one of them per attacker, and then owner, team and enemy flags decide.
 */
using UnityEngine;
using Utilities;
using Utilities.Networking;
using Utilities.Singletons;

namespace Game
{
    [RequireComponent(typeof(CircleCollider2D), typeof(Rigidbody2D))]
    public class ProjectileDamageReceiverCollision : DamageReceiverCollision<Projectile>
    {
        public Transform transform { get; protected set; }

        protected CircleCollider2D _collider;

        protected void Awake()
        {
            transform = GetComponent<Transform>();
            _collider = GetComponent<CircleCollider2D>();
            // Kinematic, so the collider moves with the projectile's transform rather than under
            // physics.
            GetComponent<Rigidbody2D>().isKinematic = true;
        }

        public override bool CanBeDamagedByPlayer(TankPlayer.TankPlayerReference player)
        {
            int layer;

            // Chooses which of the projectile's two colliders answers this player: a local-owner
            // player uses layer 20. On the server, the projectile's own player uses 20 and
            // everyone else 21. On a client, 20 serves projectiles the client does not own locally
            // and 21 serves the rest.
            if (IsPlayerLocalOwner(player))
            {
                layer = 20;
            }
            else
            {
                if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer)
                {
                    if (player == damageReceiver.player)
                    {
                        layer = 20;
                    }
                    else
                    {
                        layer = 21;
                    }
                }
                else
                {
                    if (!IsPlayerLocalOwner(damageReceiver.player))
                    {
                        layer = 20;
                    }
                    else
                    {
                        layer = 21;
                    }
                }
            }

            // Any other layer means the sibling collider handles this player, so this one rejects
            // the hit.
            if (layer != gameObject.layer)
            {
                return false;
            }

            // The cases are checked in order: owner, ownerless, teammate, enemy. A projectile with
            // no player can be damaged by anyone who passed the layer test.
            if (player == damageReceiver.player)
            {
                return (damageReceiver.damageReceiverFlags & ProjectileDamageReceiverFlags.Owner) != 0;
            }

            if (damageReceiver.player == null)
            {
                return true;
            }

            if (player != null && player.team == damageReceiver.player.team)
            {
                return (damageReceiver.damageReceiverFlags & ProjectileDamageReceiverFlags.Team) != 0;
            }

            return (damageReceiver.damageReceiverFlags & ProjectileDamageReceiverFlags.Enemy) != 0;
        }

        public override DamageReceiverCollisionFlags GetCollisionFlags(TankPlayer.TankPlayerReference player)
        {
            return DamageReceiverCollisionFlags.Projectile;
        }

        /// <summary>
        /// Called from ConfigureProjectile with the value of the damage receiver radius curve.
        /// </summary>
        public void SetRadius(float radius)
        {
            _collider.radius = radius;
        }
    }
}

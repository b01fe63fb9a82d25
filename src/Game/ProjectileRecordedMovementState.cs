/*
 * One recorded pose, made of position, rotation and scale, kept in Projectile's history to place
 * its remote collider.
 */
using UnityEngine;
using Utilities;

namespace Game
{
    public class ProjectileRecordedMovementState : RecordedState<ProjectileRecordedMovementState>
    {
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
    }
}

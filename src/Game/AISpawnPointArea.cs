/*
 * A spawn point whose assigned AI is then kept moving inside a rectangle placed relative to the
 * point.
 */
using UnityEngine;

namespace Game
{
    [AddComponentMenu("AI/Spawn Point Area")]
    public class AISpawnPointArea : AISpawnPoint 
    {
        public Rect volume;

        protected override void AssignController(TankPlayerControllerAI controller)
        {
            base.AssignController(controller);

            Transform t = GetComponent<Transform>();

            // Only the rectangle's position is converted from local to world space; its size is
            // used unchanged.
            this.controller.MoveInVolume(new Rect((Vector2)t.TransformPoint(volume.position), volume.size));
        }
    }
}

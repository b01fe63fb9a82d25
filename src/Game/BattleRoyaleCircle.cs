/*
 * Holds a circle as a 2D centre position and a radius, set together by the constructor.
 */
using UnityEngine;

namespace Game
{
    public struct BattleRoyaleCircle
    {
        public Vector2 position;
        public float radius;

        public BattleRoyaleCircle(Vector2 position, float radius)
        {
            this.position = position;
            this.radius = radius;
        }
    }
}

/*
 * The shape a projectile collides with: a single point or a circle.
 */
namespace Game
{
	public enum ProjectileCollisionType
	{
		Point,
		Circle
	}
}

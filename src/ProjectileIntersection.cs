/*
 * Predicts when and where a projectile meets a moving target. The projectile travels straight with
 * a start speed and a scalar acceleration along its path, and the target moves with constant
 * acceleration. The time is the smallest non-negative root, from Polynomial.SolveQuartic, of |d +
 * v t + A t^2/2|^2 = (s t + k t^2/2)^2. The other methods evaluate the target's path at that time
 * and aim at it.
 */
using UnityEngine;

public static class ProjectileIntersection
{
    public static float CalculateIntersectionTime(Vector3 projectileOrigin, Vector3 targetOrigin, Vector3 targetStartVelocity, Vector3 targetAcceleration, float projectileStartSpeed, float projectileAcceleration)
    {
        Vector3 d = targetOrigin - projectileOrigin;
        // Expanding both sides and subtracting gives these five coefficients, from the t^4 term
        // down to the constant |d|^2.
        float a = .25f * (targetAcceleration.sqrMagnitude - projectileAcceleration * projectileAcceleration);
        float b = Vector3.Dot(targetStartVelocity, targetAcceleration) - projectileStartSpeed * projectileAcceleration;
        float c = targetStartVelocity.sqrMagnitude + Vector3.Dot(targetAcceleration, d) - projectileStartSpeed * projectileStartSpeed;
        float d1 = 2.0f * Vector3.Dot(targetStartVelocity, d);
        float e = d.sqrMagnitude;
        return Polynomial.SolveQuartic(a, b, c, d1, e);
    }

    public static Vector3 CalculateIntersectionTarget(Vector3 projectileOrigin, Vector3 targetOrigin, Vector3 targetStartVelocity, Vector3 targetAcceleration, float projectileStartSpeed, float projectileAcceleration)
    {
        float collisionTime = CalculateIntersectionTime(projectileOrigin, targetOrigin, targetStartVelocity, targetAcceleration, projectileStartSpeed, projectileAcceleration);
        // Evaluates the target's path at the time returned, whatever its sign.
        return targetOrigin + targetStartVelocity * collisionTime + 0.5f * targetAcceleration * collisionTime * collisionTime;
    }

    public static Vector2 CalculateAimDirection(Vector3 projectileOrigin, Vector3 targetOrigin, Vector3 targetStartVelocity, Vector3 targetAcceleration, float projectileStartSpeed, float projectileAcceleration)
    {
        // The offset is normalized as a Vector3, and the implicit conversion to Vector2 then drops
        // z.
        return (CalculateIntersectionTarget(projectileOrigin, targetOrigin, targetStartVelocity, targetAcceleration, projectileStartSpeed, projectileAcceleration) - projectileOrigin).normalized;
    }
}

/*
 * Projects a point onto a plane by removing its signed distance along the normal.
 */
using UnityEngine;

namespace Utilities.Extensions
{
    public static class PlaneExtensions
    {
        public static Vector3 NearestPointOnPlane(this Plane plane, Vector3 point)
        {
            return point - plane.normal * plane.GetDistanceToPoint(point);
        }
    }
}

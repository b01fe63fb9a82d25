/*
 * Integer-coordinate 2D segment with geometric queries: crossing with another segment or a ray,
 * point-on-segment and side tests, closest-point distance, parallel and overlap checks, and
 * scanline x lookups. Most non-vertical queries go through GetSlopeIntercept, which turns the
 * segment into y = ax + b in floats, and GetIntersection, which solves two such lines. Vertical
 * segments are marked by an (infinity, infinity) sentinel that callers test for. Float results are
 * rounded back to integers and filtered by the bounding-box Contains helpers, so answers snap to
 * the integer grid.
 */
using Utilities.Extensions;
using System;
using UnityEngine;

[Serializable]
public struct IntLine2D
{
    public IntVector2 point0;
    public IntVector2 point1;

    /// <summary>
    /// A zero-length segment is invalid, and CheckIntersection rejects it before any slope is
    /// computed.
    /// </summary>
    public bool invalid
    {
        get
        {
            return point0 == point1;
        }
    }

    /// <summary>
    /// Equality depends on direction: a segment and its reverse compare unequal here, unlike in
    /// SharesBothPointsWith.
    /// </summary>
    public static bool operator ==(IntLine2D line0, IntLine2D line1)
    {
        return line0.point0 == line1.point0 && line0.point1 == line1.point1;
    }

    public static bool operator !=(IntLine2D line0, IntLine2D line1)
    {
        return line0.point0 != line1.point0 || line0.point1 != line1.point1;
    }

    public IntLine2D(IntVector2 point0, IntVector2 point1)
    {
        this.point0 = point0;
        this.point1 = point1;
    }

    public bool CheckIntersection(IntLine2D line)
    {
        IntVector2 intersection;
        return CheckIntersection(line, out intersection);
    }

    /// <summary>
    /// Segments that meet at an endpoint are never reported as crossing. Otherwise the infinite
    /// lines are solved, the result is rounded to the nearest integer point, and it is accepted
    /// only if it lies inside both bounding boxes. For example, (0,0)-(4,4) and (0,4)-(4,0) meet at
    /// (2,2), which is in both boxes.
    /// </summary>
    public bool CheckIntersection(IntLine2D line, out IntVector2 point)
    {
        point = default;

        if (invalid || line.invalid)
            return false;

        if (SharesAPointWith(line))
            return false;

        Vector2 slopeIntercept = GetSlopeIntercept();
        Vector2 intersection = GetIntersection(point0, line.point0, slopeIntercept, line.GetSlopeIntercept());

        // GetIntersection returns the infinity sentinel for parallel lines and for two vertical
        // ones.
        if (intersection.x == float.PositiveInfinity || intersection.y == float.PositiveInfinity)
            return false;

        IntVector2 intPoint = new IntVector2(Mathf.RoundToInt(intersection.x), Mathf.RoundToInt(intersection.y));
        if (Contains(intPoint, true) && line.Contains(intPoint, true))
        {
            point.x = intPoint.x;
            point.y = intPoint.y;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns (slope, intercept) for y = ax + b. For (0,0)-(2,4) the slope is (0-4)/(0-2) = 2 and
    /// the intercept is 0 - 2*0 = 0. A vertical segment returns the (infinity, infinity) sentinel
    /// instead.
    /// </summary>
    public Vector2 GetSlopeIntercept()
    {
        if (point0.x == point1.x)
            return new Vector2(float.PositiveInfinity, float.PositiveInfinity);

        float slope = (float)(point0.y - point1.y) / (float)(point0.x - point1.x);
        return new Vector2(slope, point0.y - slope * point0.x);
    }

    public bool SharesBothPointsWith(IntLine2D line)
    {
        return (this == line || (point0 == line.point1 && point1 == line.point0));
    }

    public bool SharesAPointWith(IntLine2D line)
    {
        return (point0 == line.point0 || point0 == line.point1 || point1 == line.point0 || point1 == line.point1);
    }

    /// <summary>
    /// The line's y at point.x is rounded before the comparison, which allows up to half a unit of
    /// error. For (0,0)-(3,1) and point (2,1), 2/3 rounds to 1, so the point counts as on the line.
    /// </summary>
    public bool PointIsOnLine(IntVector2 point)
    {
        // A vertical segment has no slope, so only the x match and the y range are checked.
        if (point0.x == point1.x)
        {
            return point.x == point0.x && Contains(point, true);
        }

        Vector2 slopeIntercept = GetSlopeIntercept();
        if (Mathf.RoundToInt(slopeIntercept.x * point.x + slopeIntercept.y) != point.y)
            return false;

        return (Contains(point, true));
    }

    /// <summary>
    /// Rounds the float result to the nearest integer x. On failure x is 0.
    /// </summary>
    public bool XIntersect(int y, out int x)
    {
        float floatX;
        if (XIntersect((float)y, out floatX))
        {
            x = Mathf.RoundToInt(floatX);
            return true;
        }

        x = 0;
        return false;
    }

    /// <summary>
    /// Finds where the horizontal line at height y crosses this segment. A horizontal segment never
    /// reports a crossing.
    /// </summary>
    public bool XIntersect(float y, out float x)
    {
        if (point0.y == point1.y)
        {
            x = 0;
            return false;
        }

        int min;
        int max;

        if (point0.y < point1.y)
        {
            min = point0.y;
            max = point1.y;
        }
        else
        {
            min = point1.y;
            max = point0.y;
        }

        // The y range is half-open: the lower endpoint is accepted and the upper one rejected. For
        // (0,0)-(4,4), y = 0 gives x = 0, while y = 4 returns false.
        if (y < min || y >= max)
        {
            x = 0;
            return false;
        }

        if (point0.x == point1.x)
        {
            x = point0.x;
            return true;
        }

        var slopeIntercept = GetSlopeIntercept();
        // Solves y = ax + b for x. For (0,0)-(2,4) and y = 2 this gives (2 - 0) / 2 = 1.
        x = (y - slopeIntercept.y) / slopeIntercept.x;
        return true;
    }

    public bool Raycast(IntVector2 origin, Vector2 direction, out IntVector2 point)
    {
        Vector2 slope;
        // A near-zero x direction is treated as a vertical ray, and GetIntersection then uses
        // origin.x as the ray's x.
        if (Mathf.Approximately(direction.x, 0f))
        {
            slope = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
        }
        else
        {
            var floatSlope = direction.y / direction.x;
            slope = new Vector2(floatSlope, origin.y - floatSlope * origin.x);
        }

        Vector2 intersection = GetIntersection(point0, origin, GetSlopeIntercept(), slope);

        if (intersection.x == float.PositiveInfinity || intersection.y == float.PositiveInfinity)
        {
            point = default;
            return false;
        }

        IntVector2 intPoint = new IntVector2(Mathf.RoundToInt(intersection.x), Mathf.RoundToInt(intersection.y));
        if (Contains(intPoint, true))
        {
            Vector2 castDirection = (intersection - (Vector2)origin);
            // Keeps only hits ahead of the origin by comparing the per-axis signs of the unrounded
            // offset with the ray direction. Mathf.Sign returns 1 for zero, so a zero component
            // counts as positive.
            if (Mathf.Sign(castDirection.x) == Mathf.Sign(direction.x) && Mathf.Sign(castDirection.y) == Mathf.Sign(direction.y))
            {
                point = intPoint;
                return true;
            }
        }

        point = default;
        return false;
    }

    /// <summary>
    /// Projects the point onto the segment, where r is the fraction along point0→point1, and clamps
    /// r to the endpoints. For (0,0)-(4,0) and point (1,3), r = 4/16 = 0.25, giving (1,0). For
    /// point (-2,1), r = -0.5, so point0 is returned.
    /// </summary>
    public Vector2 GetClosestPoint(IntVector2 point)
    {
        Vector2 AP = (Vector2)point - (Vector2)point0;
        Vector2 AB = (Vector2)point1 - (Vector2)point0;
        var ab = AB.sqrMagnitude;
        var r = Vector2.Dot(AP, AB) / ab;
        if (r < 0)
            return (Vector2)point0;
        if (r > 1)
            return (Vector2)point1;
        return (Vector2)point0 + AB * r;
    }

    public float GetSqrDistance(IntVector2 point)
    {
        return Vector2.SqrMagnitude(GetClosestPoint(point) - (Vector2)point);
    }

    public float GetDistance(IntVector2 point)
    {
        return Vector2.Distance(GetClosestPoint(point), (Vector2)point);
    }

    /// <summary>
    /// A vertical segment is parallel only to another vertical one. For other segments the slopes
    /// are compared approximately, and a vertical other segment's infinite slope never matches a
    /// finite one.
    /// </summary>
    public bool Parallel(IntLine2D line)
    {
        if (point0.x == point1.x)
        {
            if (line.point0.x == line.point1.x)
                return true;

            return false;
        }

        Vector2 slopeIntercept = GetSlopeIntercept();
        Vector2 slopeIntercept1 = line.GetSlopeIntercept();
        // Equal slopes count as parallel.
        return Mathf.Approximately(slopeIntercept.x, slopeIntercept1.x);
    }

    /// <summary>
    /// With ignoreDirection false, both segments must run the same way. With it true, a reversed
    /// copy also counts. Segments that are not identical must be collinear and share more than a
    /// single point.
    /// </summary>
    public bool Overlaps(IntLine2D line, bool ignoreDirection = false)
    {
        if (!ignoreDirection)
        {
            if (this == line)
                return true;
        }
        else
        {
            if (SharesBothPointsWith(line))
                return true;
        }

        if (point0.x == point1.x)
        {
            if (line.point0.x != line.point1.x)
                return false;

            if (!ignoreDirection)
            {
                bool greater0 = point0.y > point1.y;
                bool greater1 = line.point0.y > line.point1.y;
                if (greater0 != greater1)
                    return false;
            }

            if (point0.x != line.point0.x)
                return false;

            // Tests overlap of the y ranges with a strict comparison, so ranges [0,2] and [2,5],
            // which touch only at 2, return false.
            return Mathf.Max(Mathf.Min(point0.y, point1.y), Mathf.Min(line.point0.y, line.point1.y)) < Mathf.Min(Mathf.Max(point0.y, point1.y), Mathf.Max(line.point0.y, line.point1.y));
        }

        if (point0.y == point1.y)
        {
            if (line.point0.y != line.point1.y)
                return false;

            if (!ignoreDirection)
            {
                bool greater0 = point0.x > point1.x;
                bool greater1 = line.point0.x > line.point1.x;
                if (greater0 != greater1)
                    return false;
            }

            if (point0.y != line.point0.y)
                return false;

            return Mathf.Max(Mathf.Min(point0.x, point1.x), Mathf.Min(line.point0.x, line.point1.x)) < Mathf.Min(Mathf.Max(point0.x, point1.x), Mathf.Max(line.point0.x, line.point1.x));
        }

        var slopeIntercept0 = GetSlopeIntercept();
        var slopeIntercept1 = line.GetSlopeIntercept();

        if (!Mathf.Approximately(slopeIntercept0.y, slopeIntercept1.y))
            return false;

        // A segment's slope is the same in either direction, so ignoreDirection needs no adjustment here.

        if (!Mathf.Approximately(slopeIntercept0.x, slopeIntercept1.x))
            return false;

        // Uses the strict box test, so an endpoint that only touches the other segment's end does
        // not count.
        return Contains(line, false);
    }

    /// <summary>
    /// Endpoints count as inside. For any other point, the sign of its dot product with the
    /// Perpendicular extension of the segment direction decides the side. A point collinear with
    /// the segment gives zero and counts as inside.
    /// </summary>
    public bool PointIsInside(IntVector2 point)
    {
        if (this.point0 == point || this.point1 == point)
            return true;

        Vector2 left = (Vector2)this.point1 - (Vector2)this.point0;
        Vector2 right = (Vector2)point - (Vector2)this.point0;
        return Vector2.Dot(left.Perpendicular(), right) >= 0;
    }

    public override bool Equals(object obj)
    {
        // Unlike IntRect.Equals, this cast is not guarded, so obj must be an IntLine2D.
        return this == (IntLine2D)obj;
    }

    public override int GetHashCode()
    {
        // XOR does not depend on point order, so a segment and its reverse get the same hash even
        // though == tells them apart.
        return point0.GetHashCode() ^ point1.GetHashCode();
    }

    public override string ToString()
    {
        return point0.ToString() + " > " + point1.ToString();
    }

    // y = ax + b
    private Vector2 GetIntersection(IntVector2 origin0, IntVector2 origin1, Vector2 slope0, Vector2 slope1)
    {
        // Solves a0·x + b0 = a1·x + b1 as x = (b1 - b0) / (a0 - a1). For y = 2x and y = -x + 3
        // this gives x = 3 / 3 = 1 and y = 2.
        if (Mathf.Approximately(slope0.x, slope1.x))
            return new Vector2(float.PositiveInfinity, float.PositiveInfinity);

        Vector2 intersection;

        // A vertical line has its origin's x everywhere, so the other line is evaluated at that x.
        // Each origin must therefore lie on its own line.
        if (slope0.x == float.PositiveInfinity)
        {
            if (slope1.x == float.PositiveInfinity)
                return new Vector2(float.PositiveInfinity, float.PositiveInfinity);

            intersection = new Vector2(origin0.x, slope1.x * origin0.x + slope1.y);
        }
        else if (slope1.x == float.PositiveInfinity)
        {
            intersection = new Vector2(origin1.x, slope0.x * origin1.x + slope0.y);
        }
        else
        {
            var x = (slope1.y - slope0.y) / (slope0.x - slope1.x);
            intersection = new Vector2(x, slope0.x * x + slope0.y);
        }

        return intersection;
    }

    /// <summary>
    /// Tests the segment's axis-aligned bounding box, not the segment itself. With strict bounds, a
    /// horizontal or vertical segment contains no point, because its flat axis has no interior.
    /// </summary>
    private bool Contains(IntVector2 point, bool includeEndPoints = true)
    {
        int minX;
        int maxX;

        if (point0.x < point1.x)
        {
            minX = point0.x;
            maxX = point1.x;
        }
        else
        {
            minX = point1.x;
            maxX = point0.x;
        }

        int minY;
        int maxY;

        if (point0.y < point1.y)
        {
            minY = point0.y;
            maxY = point1.y;
        }
        else
        {
            minY = point1.y;
            maxY = point0.y;
        }

        if (includeEndPoints)
            return point.x >= minX && point.x <= maxX && point.y >= minY && point.y <= maxY;
        else
            return point.x > minX && point.x < maxX && point.y > minY && point.y < maxY;
    }

    private bool Contains(IntLine2D line, bool includeEndPoints = true)
    {
        // Checks both ways, so a segment that fully covers the other is still caught even when
        // none of its own endpoints is inside.
        return (Contains(line.point0, includeEndPoints) || Contains(line.point1, includeEndPoints) || line.Contains(point0, includeEndPoints) || line.Contains(point1, includeEndPoints));
    }
}

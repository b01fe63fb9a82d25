/*
 * Integer-coordinate triangle with area and winding helpers, a point-in-triangle test, and
 * adjacency checks against another triangle or a closed outline. Each static helper takes the
 * three points directly and has an instance twin that works on the fields. Every area value comes
 * from the same cross-product formula.
 */
using UnityEngine;

public struct IntTriangle2D
{
    public IntVector2 point0;
    public IntVector2 point1;
    public IntVector2 point2;

    /// <summary>
    /// A zero-area (collinear) triangle counts as reversed, as does a clockwise one.
    /// </summary>
    public static bool CalculateReversed(IntVector2 point0, IntVector2 point1, IntVector2 point2)
    {
        return CalculateDoubleSignedArea(point0, point1, point2) <= 0;
    }

    public static float CalculateArea(IntVector2 point0, IntVector2 point1, IntVector2 point2)
    {
        return CalculateDoubleArea(point0, point1, point2) * 0.5f;
    }

    public static float CalculateSignedArea(IntVector2 point0, IntVector2 point1, IntVector2 point2)
    {
        return CalculateDoubleSignedArea(point0, point1, point2) * 0.5f;
    }

    public static float CalculateDoubleArea(IntVector2 point0, IntVector2 point1, IntVector2 point2)
    {
        return Mathf.Abs(CalculateDoubleSignedArea(point0, point1, point2));
    }

    /// <summary>
    /// Cross product of the edges point0→point1 and point0→point2, computed in integers. For
    /// (0,0),(1,0),(0,1) it gives 1*1 - 0*0 = 1, which is positive for counterclockwise order with
    /// y up, so the area is 0.5.
    /// </summary>
    public static float CalculateDoubleSignedArea(IntVector2 point0, IntVector2 point1, IntVector2 point2)
    {
        return (point1.x - point0.x) * (point2.y - point0.y) - (point2.x - point0.x) * (point1.y - point0.y);
    }

    public static bool ContainsPoint(IntVector2 point0, IntVector2 point1, IntVector2 point2, IntVector2 point)
    {
        // The point is inside when it lies on the left of (or on) every edge
        int edge0X = point1.x - point0.x;
        int edge0Y = point1.y - point0.y;
        int edge1X = point2.x - point1.x;
        int edge1Y = point2.y - point1.y;
        int edge2X = point0.x - point2.x;
        int edge2Y = point0.y - point2.y;

        int cross0 = edge0X * (point.y - point0.y) - edge0Y * (point.x - point0.x);
        int cross1 = edge1X * (point.y - point1.y) - edge1Y * (point.x - point1.x);
        int cross2 = edge2X * (point.y - point2.y) - edge2Y * (point.x - point2.x);

        // Works only for counterclockwise triangles, since interior points of a clockwise one give
        // negative crosses. Points on an edge give zero and pass: for (0,0),(2,0),(0,2) and point
        // (1,1), the crosses are 2, 0 and 2.
        return cross1 >= 0 && cross2 >= 0 && cross0 >= 0;
    }

    public IntTriangle2D(IntVector2 point0, IntVector2 point1, IntVector2 point2)
    {
        this.point0 = point0;
        this.point1 = point1;
        this.point2 = point2;
    }

    /// <summary>
    /// Two triangles are adjacent when two of this triangle's points also occur in other, and
    /// otherPoint is this triangle's remaining point. Identical triangles match the first case and
    /// return point2.
    /// </summary>
    public bool IsAdjacent(IntTriangle2D other, out IntVector2 otherPoint)
    {
        bool sharedPoint0 = point0 == other.point0 || point0 == other.point1 || point0 == other.point2;
        bool sharedPoint1 = point1 == other.point0 || point1 == other.point1 || point1 == other.point2;

        // Shares first and second points
        if (sharedPoint0 && sharedPoint1)
        {
            otherPoint = point2;
            return true;
        }

        bool sharedPoint2 = point2 == other.point0 || point2 == other.point1 || point2 == other.point2;

        // Shares first and third points
        if (sharedPoint0 && sharedPoint2)
        {
            otherPoint = point1;
            return true;
        }

        // Shares second and third points
        if (sharedPoint1 && sharedPoint2)
        {
            otherPoint = point0;
            return true;
        }

        otherPoint = default;
        return false;
    }

    /// <summary>
    /// Treats the list as a closed outline, pairing each entry with the one before it and the first
    /// entry with the last. A match needs two triangle points spread over such a pair, and
    /// matchIndex is the index of the pair's second entry. For outline A,B,C and triangle (B,C,X),
    /// the pair (B,C) matches at i = 2 with otherPoint X. The list must not be empty, because its
    /// last entry is read first.
    /// </summary>
    public bool IsAdjacent(System.Collections.Generic.List<IntVector2> points, out int matchIndex, out IntVector2 otherPoint)
    {
        var point0 = this.point0;
        var point1 = this.point1;
        var point2 = this.point2;

        var sharedPoint0 = point0 == points[points.Count - 1];
        var sharedPoint1 = point1 == points[points.Count - 1];
        var sharedPoint2 = point2 == points[points.Count - 1];

        for (int i = 0; i < points.Count; i++)
        {
            var checkSharedPoint0 = point0 == points[i];
            var checkSharedPoint1 = point1 == points[i];
            var checkSharedPoint2 = point2 == points[i];

            // Shares first and second points
            if ((checkSharedPoint0 || sharedPoint0) && (checkSharedPoint1 || sharedPoint1))
            {
                matchIndex = i;
                otherPoint = point2;
                return true;
            }

            // Shares first and third points
            if ((checkSharedPoint0 || sharedPoint0) && (checkSharedPoint2 || sharedPoint2))
            {
                matchIndex = i;
                otherPoint = point1;
                return true;
            }

            // Shares second and third points
            if ((checkSharedPoint1 || sharedPoint1) && (checkSharedPoint2 || sharedPoint2))
            {
                matchIndex = i;
                otherPoint = point0;
                return true;
            }

            // This entry's matches become the previous-entry flags for the next pair.
            sharedPoint0 = checkSharedPoint0;
            sharedPoint1 = checkSharedPoint1;
            sharedPoint2 = checkSharedPoint2;
        }

        matchIndex = -1;
        otherPoint = default;
        return false;
    }

    public bool ContainsPoint(IntVector2 point)
    {
        return ContainsPoint(point0, point1, point2, point);
    }

    /// <summary>
    /// Swaps point1 and point2 in this struct, so calling it on a copy, such as a value read from a
    /// list, leaves the stored triangle unchanged. A zero-area triangle is swapped too.
    /// </summary>
    public void CorrectWindingOrder()
    {
        if (this.CalculateReversed())
        {
            var temp = point1;

            point1 = point2;
            point2 = temp;
        }
    }

    public bool CalculateReversed()
    {
        return this.CalculateDoubleSignedArea() <= 0;
    }

    public float CalculateArea()
    {
        return this.CalculateDoubleArea() * 0.5f;
    }

    public float CalculateSignedArea()
    {
        return this.CalculateDoubleSignedArea() * 0.5f;
    }

    public float CalculateDoubleArea()
    {
        return Mathf.Abs(this.CalculateDoubleSignedArea());
    }

    public float CalculateDoubleSignedArea()
    {
        return (point1.x - point0.x) * (point2.y - point0.y) - (point2.x - point0.x) * (point1.y - point0.y);
    }

    public override string ToString()
    {
        return "Point0: " + point0 + " Point1: " + point1 + " Point2: " + point2;
    }
}

/*
 * Float 2D triangle with barycentric point tests, area and winding helpers, adjacency checks, and
 * a static routine that finds where a line crosses its edges. The subdivision code relies on that
 * routine, which reports the two crossed edges with their points and their fractions along each
 * edge. Containment uses barycentric coordinates and does not depend on winding, unlike
 * IntTriangle2D.ContainsPoint. The adjacency checks compare points with the Approximately
 * extension rather than exact equality.
 */
using Utilities.Extensions;
using System.Collections.Generic;
using UnityEngine;

public struct Triangle2D
{
    public Vector2 point0;
    public Vector2 point1;
    public Vector2 point2;

    /// <summary>
    /// Finds the two edges the line crosses, edges 0 then 1 then 2, and reports them in that order.
    /// The fraction along each edge is measured along the edge's longer axis.
    /// </summary>
    public static bool GetIntersectingPoints(Line2D line, Vector2 point0, Vector2 point1, Vector2 point2,
        out Triangle2DIntersection intersection0, out Triangle2DIntersection intersection1)
    {
        // Edges are named by their start point: edge 0 is point0→point1, edge 1 is point1→point2,
        // and edge 2 is point2→point0.
        Line2D line0 = new Line2D(point0, point1);
        Vector2 intersection;
        bool hasIntersectionWithLine0 = line0.CheckIntersection(line, out intersection);

        Line2D line1 = new Line2D(point1, point2);
        Vector2 lineIntersection1;
        bool hasIntersectionWithLine1 = line1.CheckIntersection(line, out lineIntersection1);

        // When edges 0 and 1 both cross, edge 2 is not tested. intersection0 is always on the
        // lower-numbered edge, and SplitTriangle's branches depend on that order.
        if (hasIntersectionWithLine0 && hasIntersectionWithLine1)
        {
            intersection0 = new Triangle2DIntersection(Triangle2DIntersectionSide.Side0, intersection, InverseLerpAlongEdge(point0, point1, intersection));
            intersection1 = new Triangle2DIntersection(Triangle2DIntersectionSide.Side1, lineIntersection1, InverseLerpAlongEdge(point1, point2, lineIntersection1));
            return true;
        }

        Line2D line2 = new Line2D(point2, point0);
        Vector2 intersection2;
        if (line2.CheckIntersection(line, out intersection2))
        {
            if (hasIntersectionWithLine0)
            {
                intersection0 = new Triangle2DIntersection(Triangle2DIntersectionSide.Side0, intersection, InverseLerpAlongEdge(point0, point1, intersection));
                intersection1 = new Triangle2DIntersection(Triangle2DIntersectionSide.Side2, intersection2, InverseLerpAlongEdge(point2, point0, intersection2));
                return true;
            }
            if (hasIntersectionWithLine1)
            {
                intersection0 = new Triangle2DIntersection(Triangle2DIntersectionSide.Side1, lineIntersection1, InverseLerpAlongEdge(point1, point2, lineIntersection1));
                intersection1 = new Triangle2DIntersection(Triangle2DIntersectionSide.Side2, intersection2, InverseLerpAlongEdge(point2, point0, intersection2));
                return true;
            }
        }

        // A line that crosses one edge or none returns false with default outputs.
        intersection0 = default;
        intersection1 = default;
        return false;
    }

    /// <summary>
    /// Measuring along the longer axis keeps the fraction defined for vertical or horizontal edges.
    /// For (0,0)-(1,4) and point (0.5,2), y is the longer axis and InverseLerp(0, 4, 2) = 0.5.
    /// Mathf.InverseLerp clamps the result to 0..1.
    /// </summary>
    static float InverseLerpAlongEdge(Vector2 start, Vector2 end, Vector2 point)
    {
        if (Mathf.Abs(end.x - start.x) >= Mathf.Abs(end.y - start.y))
            return Mathf.InverseLerp(start.x, end.x, point.x);
        return Mathf.InverseLerp(start.y, end.y, point.y);
    }

    public Triangle2D(Vector2 point0, Vector2 point1, Vector2 point2)
    {
        this.point0 = point0;
        this.point1 = point1;
        this.point2 = point2;
    }

    public bool Barycentric(Vector2 point, out Vector3 coordinate)
    {
        // The weights for point0, point1 and point2 are written even when the point is outside.
        coordinate = GetBarycentricCoordinate(point);

        return IsBarycentricCoordinateValid(coordinate);
    }

    public bool Contains(Vector2 point)
    {
        return IsBarycentricCoordinateValid(GetBarycentricCoordinate(point));
    }

    public Vector2 GetPoint(Vector3 barycentricCoordinate)
    {
        // Reverses GetBarycentricCoordinate: weights (0.5, 0.25, 0.25) on (0,0),(1,0),(0,1) give
        // (0.25, 0.25).
        return point0 * barycentricCoordinate.x + point1 * barycentricCoordinate.y + point2 * barycentricCoordinate.z;
    }

    /// <summary>
    /// Same rule as IntTriangle2D.IsAdjacent. When nothing matches, otherPoint is zero.
    /// </summary>
    public bool IsAdjacent(Triangle2D other, out Vector2 otherPoint)
    {
        bool sharedPoint0 = point0.Approximately(other.point0) || point0.Approximately(other.point1) || point0.Approximately(other.point2);
        bool sharedPoint1 = point1.Approximately(other.point0) || point1.Approximately(other.point1) || point1.Approximately(other.point2);

        // Shares first and second points
        if (sharedPoint0 && sharedPoint1)
        {
            otherPoint = point2;
            return true;
        }

        bool sharedPoint2 = point2.Approximately(other.point0) || point2.Approximately(other.point1) || point2.Approximately(other.point2);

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

        otherPoint = Vector3.zero;
        return false;
    }

    /// <summary>
    /// Pairs each list entry with the previous one around a closed outline, as IntTriangle2D does.
    /// The list must not be empty.
    /// </summary>
    public bool IsAdjacent(List<Vector2> points, out int matchIndex, out Vector2 otherPoint)
    {
        bool sharedPoint0 = point0.Approximately(points[points.Count - 1]);
        bool sharedPoint1 = point1.Approximately(points[points.Count - 1]);
        bool sharedPoint2 = point2.Approximately(points[points.Count - 1]);

        for (int i = 0; i < points.Count; i++)
        {
            var checkSharedPoint0 = point0.Approximately(points[i]);
            var checkSharedPoint1 = point1.Approximately(points[i]);
            var checkSharedPoint2 = point2.Approximately(points[i]);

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

            sharedPoint0 = checkSharedPoint0;
            sharedPoint1 = checkSharedPoint1;
            sharedPoint2 = checkSharedPoint2;
        }

        matchIndex = -1;
        otherPoint = Vector3.zero;
        return false;
    }

    /// <summary>
    /// Returns true when point1 and point2 were swapped. Zero-area triangles are swapped as well.
    /// </summary>
    public bool CorrectWindingOrder()
    {
        if (CalculateReversed())
        {
            var temp = point1;

            point1 = point2;
            point2 = temp;
            return true;
        }

        return false;
    }

    public bool CalculateReversed()
    {
        return CalculateDoubleSignedArea() <= 0;
    }

    public float CalculateArea()
    {
        return CalculateDoubleArea() * 0.5f;
    }

    public float CalculateSignedArea()
    {
        return CalculateDoubleSignedArea() * 0.5f;
    }

    public float CalculateDoubleArea()
    {
        return Mathf.Abs(CalculateDoubleSignedArea());
    }

    public float CalculateDoubleSignedArea()
    {
        return (point1.x - point0.x) * (point2.y - point0.y) - (point2.x - point0.x) * (point1.y - point0.y);
    }

    /// <summary>
    /// Solves point - point0 = v·(point1 - point0) + w·(point2 - point0) through dot products. For
    /// (0,0),(1,0),(0,1) and point (0.25,0.25): dot00 = dot11 = 1, dot01 = 0 and dot20 = dot21 =
    /// 0.25, so v = w = 0.25 and the result is (0.5, 0.25, 0.25).
    /// </summary>
    private Vector3 GetBarycentricCoordinate(Vector2 point)
    {
        Vector2 vector0 = point1 - point0;
        Vector2 vector1 = point2 - point0;
        Vector2 vector2 = point - point0;

        var dot00 = Vector2.Dot(vector0, vector0);
        var dot01 = Vector2.Dot(vector0, vector1);
        var dot11 = Vector2.Dot(vector1, vector1);
        var dot20 = Vector2.Dot(vector2, vector0);
        var dot21 = Vector2.Dot(vector2, vector1);

        // When the denominator is exactly 0 (a zero-area triangle), v and w become infinite or
        // NaN. The range check rejects these values, so such a triangle contains no point.
        float denominator = (dot00 * dot11 - dot01 * dot01);
        float v = (dot11 * dot20 - dot01 * dot21) / denominator;
        float w = (dot00 * dot21 - dot01 * dot20) / denominator;
        return new Vector3(1 - v - w, v, w);
    }

    private bool IsBarycentricCoordinateValid(Vector3 coordinate)
    {
        // The bounds are inclusive, so points on an edge or at a vertex count as inside.
        return coordinate.x >= 0.0f && coordinate.x <= 1.0f && coordinate.y >= 0.0f && coordinate.y <= 1.0f && coordinate.z >= 0.0f && coordinate.z <= 1.0f;
    }

    public override string ToString()
    {
        return "Point0: " + point0 + " Point1: " + point1 + " Point2: " + point2;
    }
}

using System.Collections.Generic;

/// <summary>
/// Polygon helpers for the level grid. Outlines run clockwise (negative shoelace area, y up), the
/// way Clipper returns them with ReverseSolution; holes run counter-clockwise.
/// </summary>
public static class IntPolygon2D
{
    /// <summary>
    /// A closed point list (last point repeats the first) with at least three corners, no
    /// zero-length edge, a non-zero area and no two non-adjacent edges crossing.
    /// </summary>
    public static bool IsValid(List<IntVector2> shape)
    {
        if (shape == null || shape.Count < 4 || shape[0] != shape[shape.Count - 1])
            return false;

        int edgeCount = shape.Count - 1;
        for (int i = 0; i < edgeCount; i++)
        {
            if (shape[i] == shape[i + 1])
                return false;
        }

        if (GetDoubleSignedArea(shape) == 0)
            return false;

        for (int i = 0; i < edgeCount; i++)
        {
            IntLine2D line = new IntLine2D(shape[i], shape[i + 1]);
            for (int j = i + 2; j < edgeCount; j++)
            {
                // The first and last edges meet at the closing point.
                if (i == 0 && j == edgeCount - 1)
                    continue;

                if (line.CheckIntersection(new IntLine2D(shape[j], shape[j + 1])))
                    return false;
            }
        }

        return true;
    }

    public static void CorrectWindingOrder(List<IntVector2> shape)
    {
        if (GetDoubleSignedArea(shape) > 0)
            shape.Reverse();
    }

    /// <summary>
    /// Joins each hole to the outline through a bridge from the hole's rightmost point to a
    /// vertex it can see, so outline and holes become one clockwise point list that goes round
    /// each hole; both ends of a bridge appear twice.
    /// </summary>
    public static void AddHolesToPoints(List<IntVector2> points, List<List<IntVector2>> holes)
    {
        List<List<IntVector2>> remaining = new List<List<IntVector2>>(holes);
        // Rightmost holes first, so a bridge never has to pass a hole not yet joined.
        remaining.Sort((a, b) => b[GetRightmostIndex(b)].x.CompareTo(a[GetRightmostIndex(a)].x));

        while (remaining.Count > 0)
        {
            List<IntVector2> hole = remaining[0];
            remaining.RemoveAt(0);

            int holeIndex = GetRightmostIndex(hole);
            IntVector2 holePoint = hole[holeIndex];
            int bridgeIndex = -1;
            long bridgeDistance = long.MaxValue;

            for (int i = 0; i < points.Count; i++)
            {
                IntVector2 point = points[i];
                long dx = point.x - holePoint.x, dy = point.y - holePoint.y;
                long distance = dx * dx + dy * dy;
                if (distance >= bridgeDistance)
                    continue;
                if (!IsInCorner(points[(i + points.Count - 1) % points.Count], point, points[(i + 1) % points.Count], holePoint))
                    continue;
                if (CrossesAny(holePoint, point, points) || CrossesAny(holePoint, point, hole))
                    continue;

                bool blocked = false;
                for (int h = 0; h < remaining.Count && !blocked; h++)
                    blocked = CrossesAny(holePoint, point, remaining[h]);
                if (blocked)
                    continue;

                bridgeIndex = i;
                bridgeDistance = distance;
            }

            if (bridgeIndex < 0)
                continue;

            List<IntVector2> splice = new List<IntVector2>(hole.Count + 2);
            for (int i = 0; i <= hole.Count; i++)
                splice.Add(hole[(holeIndex + i) % hole.Count]);
            splice.Add(points[bridgeIndex]);
            points.InsertRange(bridgeIndex + 1, splice);
        }
    }

    /// <summary>
    /// Twice the shoelace area; the closing point of a closed list adds nothing.
    /// </summary>
    private static long GetDoubleSignedArea(List<IntVector2> points)
    {
        long area = 0;
        for (int i = 0; i < points.Count; i++)
        {
            IntVector2 a = points[i];
            IntVector2 b = points[(i + 1) % points.Count];
            area += (long)a.x * b.y - (long)b.x * a.y;
        }
        return area;
    }

    private static int GetRightmostIndex(List<IntVector2> points)
    {
        int index = 0;
        for (int i = 1; i < points.Count; i++)
        {
            if (points[i].x > points[index].x)
                index = i;
        }
        return index;
    }

    private static long Cross(IntVector2 origin, IntVector2 a, IntVector2 b)
    {
        return (long)(a.x - origin.x) * (b.y - origin.y) - (long)(a.y - origin.y) * (b.x - origin.x);
    }

    /// <summary>
    /// True when target lies inside the corner previous-point-next of a clockwise outline, where
    /// the inside is right of both edges.
    /// </summary>
    private static bool IsInCorner(IntVector2 previous, IntVector2 point, IntVector2 next, IntVector2 target)
    {
        bool rightOfIncoming = Cross(previous, point, target) < 0;
        bool rightOfOutgoing = Cross(point, next, target) < 0;
        if (Cross(previous, point, next) <= 0)
            return rightOfIncoming && rightOfOutgoing;
        return rightOfIncoming || rightOfOutgoing;
    }

    /// <summary>
    /// True when segment a-b touches an edge of the closed list that does not end at a or b.
    /// </summary>
    private static bool CrossesAny(IntVector2 a, IntVector2 b, List<IntVector2> points)
    {
        for (int i = 0; i < points.Count; i++)
        {
            IntVector2 c = points[i];
            IntVector2 d = points[(i + 1) % points.Count];
            if (c == a || c == b || d == a || d == b)
                continue;

            long d1 = Cross(a, b, c), d2 = Cross(a, b, d), d3 = Cross(c, d, a), d4 = Cross(c, d, b);
            if (((d1 > 0 && d2 > 0) || (d1 < 0 && d2 < 0)) || ((d3 > 0 && d4 > 0) || (d3 < 0 && d4 < 0)))
                continue;
            if (d1 == 0 && d2 == 0 && !BoxesOverlap(a, b, c, d))
                continue;
            return true;
        }
        return false;
    }

    private static bool BoxesOverlap(IntVector2 a, IntVector2 b, IntVector2 c, IntVector2 d)
    {
        return System.Math.Max(a.x, b.x) >= System.Math.Min(c.x, d.x) && System.Math.Max(c.x, d.x) >= System.Math.Min(a.x, b.x)
            && System.Math.Max(a.y, b.y) >= System.Math.Min(c.y, d.y) && System.Math.Max(c.y, d.y) >= System.Math.Min(a.y, b.y);
    }
}

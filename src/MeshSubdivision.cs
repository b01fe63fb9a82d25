/*
 * Cuts a triangle mesh in place along a regular grid in the XY plane, so that no triangle crosses
 * a line at a multiple of spacing. SplitTriangle splits each triangle crossing a vertical grid
 * line and then each one crossing a horizontal line. New vertices go on the crossed edges with z
 * interpolated. AddVertex welds vertices through a dictionary keyed on positions scaled by 1 /
 * mergeTolerance, so cuts on a shared edge reuse one vertex. The caller's vertices list gains the
 * new points, and the triangles list keeps the original slots first and appends the extra pieces.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeshSubdivision
{
    public static void SubdivideMesh(List<Vector3> vertices, List<int> triangles, float spacing, float mergeTolerance)
    {
        // A zero or negative tolerance or spacing leaves the mesh untouched; both values are later
        // used as divisors.
        if (mergeTolerance <= 0f || spacing <= 0f)
            return;

        Dictionary<IntVector3, int> vertexIndices = new Dictionary<IntVector3, int>(vertices.Count * 2);

        var multiplier = 1f / mergeTolerance;

        var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);

        for (var i = 0; i < vertices.Count; i++)
        {
            // Input vertices must give distinct keys, because Dictionary.Add throws on a
            // duplicate.
            vertexIndices.Add(new IntVector3(vertices[i] * multiplier), i);

            min = Vector3.Min(min, vertices[i]);
            max = Vector3.Max(max, vertices[i]);
        }

        var startTriangleCount = triangles.Count / 3;
        var newTriangles = new List<MeshSubdivisionTriangle>(startTriangleCount * 2);

        for (var i = 0; i < startTriangleCount; i++)
        {
            var index = i * 3;
            newTriangles.Add(new MeshSubdivisionTriangle(
                triangles[index],
                triangles[index + 1],
                triangles[index + 2]
            ));
        }

        // Split all triangles along vertical lines
        var startX = Mathf.CeilToInt(min.x / spacing);
        // Grid lines are the multiples of spacing inside the bounding box, inclusive. With min.x
        // 0.3, max.x 2.5 and spacing 1, the lines are x = 1 and x = 2.
        var endX = Mathf.FloorToInt(max.x / spacing);
        for (var x = startX; x <= endX; x++)
        {
            var posX = x * spacing;

            // The line reaches one unit past the box in y, so it spans every triangle.
            var splitLine = new Line2D(new Vector2(posX, max.y + 1f), new Vector2(posX, min.y - 1f));
            // Read before the loop, so pieces appended for this line are not split again by the
            // same line. Later lines do reach them, because count is read again for each line.
            var count = newTriangles.Count;

            for (var i = 0; i < count; i++)
            {
                SplitTriangle(newTriangles, vertices, vertexIndices, splitLine, i, multiplier);
            }
        }

        // Split all triangles along horizontal lines
        var startY = Mathf.CeilToInt(min.y / spacing);
        var endY = Mathf.FloorToInt(max.y / spacing);
        for (var y = startY; y <= endY; y++)
        {
            var posY = y * spacing;

            var splitLine = new Line2D(new Vector2(max.x + 1f, posY), new Vector2(min.x - 1f, posY));
            var count = newTriangles.Count;
            for (var i = 0; i < count; i++)
            {
                SplitTriangle(newTriangles, vertices, vertexIndices, splitLine, i, multiplier);
            }
        }

        for (var i = 0; i < newTriangles.Count; i++)
        {
            // The first startTriangleCount entries are the original triangles, shrunk in place by
            // SplitTriangle, so they overwrite their own slots; every further piece is appended.
            if (i < startTriangleCount)
            {
                triangles[i * 3] = newTriangles[i].vertex0;
                triangles[i * 3 + 1] = newTriangles[i].vertex1;
                triangles[i * 3 + 2] = newTriangles[i].vertex2;
                continue;
            }

            triangles.Add(newTriangles[i].vertex0);
            triangles.Add(newTriangles[i].vertex1);
            triangles.Add(newTriangles[i].vertex2);
        }
    }

    /// <summary>
    /// Returns the index of a vertex already stored under the same scaled key, keeping that
    /// vertex's position. Otherwise appends the new vertex.
    /// </summary>
    private static int AddVertex(List<Vector3> vertices, Dictionary<IntVector3, int> vertexIndices, Vector3 vertex,
        float multiplier)
    {
        var indexKey = new IntVector3(vertex * multiplier);

        int index;
        if (vertexIndices.TryGetValue(indexKey, out index))
            return index;

        index = vertices.Count;
        vertices.Add(vertex);

        vertexIndices.Add(indexKey, index);

        return index;
    }

    /// <summary>
    /// Splits one triangle along the line, appends two new pieces, and shrinks the stored triangle
    /// to the third. The crossed edges arrive in edge order (0 = p0→p1, 1 = p1→p2, 2 = p2→p0). Each
    /// of the three branches is named by the vertex left alone on one side of the line. Every piece
    /// lists its points in the boundary order v0, v1, v2, so winding is kept.
    /// </summary>
    private static void SplitTriangle(List<MeshSubdivisionTriangle> triangles, List<Vector3> vertices,
        Dictionary<IntVector3, int> vertexIndices, Line2D splitLine, int triangleIndex, float multiplier)
    {
        var triangleData = triangles[triangleIndex];

        var p0 = vertices[triangleData.vertex0];
        var p1 = vertices[triangleData.vertex1];
        var p2 = vertices[triangleData.vertex2];

        Triangle2DIntersection intersection0;
        Triangle2DIntersection intersection1;
        // The Vector3 points convert to Vector2 here, so the crossing is found in XY only.
        if (!Triangle2D.GetIntersectingPoints(splitLine, p0, p1, p2, out intersection0, out intersection1))
            return;

        if (intersection0.side == Triangle2DIntersectionSide.Side0)
        {
            // Each fraction is measured from the edge's first point, so the z lerp runs in the
            // same direction as the edge.
            var vert0 = new Vector3(intersection0.intersectionPoint.x, intersection0.intersectionPoint.y,
                Mathf.Lerp(p0.z, p1.z, intersection0.normalizedIntersectionDistance));

            var index0 = AddVertex(vertices, vertexIndices, vert0, multiplier);

            // Edges 0 and 1 cross: vertex1 is alone, so the stored triangle becomes (cut0,
            // vertex1, cut1), and the two pieces cover vertex0 and vertex2.
            if (intersection1.side == Triangle2DIntersectionSide.Side1)
            {
                var vert1 = new Vector3(intersection1.intersectionPoint.x, intersection1.intersectionPoint.y,
                    Mathf.Lerp(p1.z, p2.z, intersection1.normalizedIntersectionDistance));

                var index1 = AddVertex(vertices, vertexIndices, vert1, multiplier);

                triangles.Add(
                    new MeshSubdivisionTriangle(
                        triangleData.vertex0,
                        index0,
                        index1)
                    );

                triangles.Add(
                    new MeshSubdivisionTriangle(
                        triangleData.vertex0,
                        index1,
                        triangleData.vertex2)
                );

                triangleData.vertex0 = index0;
                triangleData.vertex2 = index1;
            }
            else
            {
                // Edges 0 and 2 cross: vertex0 is alone and the stored triangle becomes (vertex0,
                // cut0, cut1).
                var vert1 = new Vector3(intersection1.intersectionPoint.x, intersection1.intersectionPoint.y,
                    Mathf.Lerp(p2.z, p0.z, intersection1.normalizedIntersectionDistance));

                var index1 = AddVertex(vertices, vertexIndices, vert1, multiplier);

                triangles.Add(
                    new MeshSubdivisionTriangle(
                        index0,
                        triangleData.vertex1,
                        triangleData.vertex2)
                    );

                triangles.Add(
                    new MeshSubdivisionTriangle(
                        index0,
                        triangleData.vertex2,
                        index1)
                );

                triangleData.vertex1 = index0;
                triangleData.vertex2 = index1;
            }
        }
        else
        {
            // Edges 1 and 2 cross: vertex2 is alone and the stored triangle becomes (cut1, cut0,
            // vertex2).
            var vert0 = new Vector3(intersection0.intersectionPoint.x, intersection0.intersectionPoint.y,
                Mathf.Lerp(p1.z, p2.z, intersection0.normalizedIntersectionDistance));

            var vert1 = new Vector3(intersection1.intersectionPoint.x, intersection1.intersectionPoint.y,
                Mathf.Lerp(p2.z, p0.z, intersection1.normalizedIntersectionDistance));

            var index0 = AddVertex(vertices, vertexIndices, vert0, multiplier);
            var index1 = AddVertex(vertices, vertexIndices, vert1, multiplier);

            triangles.Add(
                new MeshSubdivisionTriangle(
                    triangleData.vertex0,
                    triangleData.vertex1,
                    index0)
                );

            triangles.Add(
                new MeshSubdivisionTriangle(
                    triangleData.vertex0,
                    index0,
                    index1)
            );

            triangleData.vertex0 = index1;
            triangleData.vertex1 = index0;
        }

        // Stores the shrunken triangle in its original slot, which SubdivideMesh later writes over
        // the original indices.
        triangles[triangleIndex] = triangleData;
    }
}

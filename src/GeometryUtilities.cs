using Utilities.Extensions;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Triangle as three vertex indices into a mesh's vertex array.
/// </summary>
public struct MeshSubdivisionTriangle
{
    public int vertex0, vertex1, vertex2;

    public MeshSubdivisionTriangle(int vertex0, int vertex1, int vertex2)
    {
        this.vertex0 = vertex0;
        this.vertex1 = vertex1;
        this.vertex2 = vertex2;
    }
}

public static class Polygon
{
    /// <summary>
    /// Shoelace centroid of a closed polygon; the last point connects back to the first without
    /// being repeated. Needs at least one point, and a zero-area outline divides by zero.
    /// </summary>
    public static Vector2 FindCentroid(Vector2[] points)
    {
        Vector2 result = Vector2.zero;
        float area = 0;
        float val = 0;
        float x1 = 0;
        float y1 = 0;
        float x2 = 0;
        float y2 = 0;

        int i;

        // After this loop i is points.Length - 1, so the lines after it add the closing edge from
        // the last point back to point 0.
        for (i = 0; i < points.Length - 1; i++)
        {
            x1 = points[i].x;
            y1 = points[i].y;
            x2 = points[i + 1].x;
            y2 = points[i + 1].y;
            val = (x1 * y2 - x2 * y1);
            area += val;
            result.x += (x1 + x2) * val;
            result.y += (y1 + y2) * val;
        }

        x1 = points[i].x;
        y1 = points[i].y;
        x2 = points[0].x;
        y2 = points[0].y;
        val = (x1 * y2 - x2 * y1);
        area += val;
        result.x += (x1 + x2) * val;
        result.y += (y1 + y2) * val;

        // area is the signed area, so the centroid is correct for either winding. For the unit
        // square (0,0),(1,0),(1,1),(0,1) the area is 1 and the result is (0.5,0.5).
        area *= 0.5f;
        result.x /= (6.0f * area);
        result.y /= (6.0f * area);

        return result;
    }

    /// <summary>
    /// Returns one offset vector per vertex of a closed outline, bisecting the two adjacent edge
    /// normals. It is scaled so moving every vertex by it keeps each edge at unit distance from its
    /// old position.
    /// </summary>
    public static Vector2[] GetPolygonNormals(Vector2[] points)
    {
        Vector2[] normals = new Vector2[points.Length];

        for (int i = 0; i < points.Length; i++)
        {
            // Get two neighbor normals
            Vector2 p = i > 0 ? points[i - 1] : points[points.Length - 1];
            Vector2 n = i < points.Length - 1 ? points[i + 1] : points[0];
            Vector2 d1 = (points[i] - p).normalized;
            Vector2 d2 = (n - points[i]).normalized;

            // Get perpendicular vectors, to get line normals
            Vector2 normal1 = d1.Perpendicular();
            Vector2 normal2 = d2.Perpendicular();

            // Figure out angle between normals and opposite direction
            float angle = Vector2.Angle(normal1, normal2);
            float orginalAngle = angle;
            // A positive dot means the corner turns the other way, so the angle is measured as a
            // reflex angle instead.
            if (Vector2.Dot(d1, normal2) > 0) angle = 360 - angle;
            if (angle >= 270) angle = 360 - angle;

            if (angle < 180)
            {
                angle = 180 - angle;
                // Apply scale and slerp results
                float scale = 1 / Mathf.Sin(angle * 0.5f * Mathf.Deg2Rad);
                Vector2 slerp = Vector3.Slerp(normal1, normal2, 0.5f);

                normals[i] = slerp * scale;
            }
            else
            {
                normals[i] = Vector3.Slerp(normal1, normal2, 0.5f) / Mathf.Cos(orginalAngle * Mathf.Deg2Rad * 0.5f);
            }
        }

        return normals;
    }

    /// <summary>
    /// Same as the Vector2[] overload, for integer points cast to Vector2.
    /// </summary>
    public static Vector2[] GetPolygonNormals(List<IntVector2> points)
    {
        Vector2[] normals = new Vector2[points.Count];

        for (int i = 0; i < points.Count; i++)
        {
            // Get two neighbor normals
            Vector2 p = (Vector2)(i > 0 ? points[i - 1] : points[points.Count - 1]);
            Vector2 n = (Vector2)(i < points.Count - 1 ? points[i + 1] : points[0]);
            Vector2 d1 = ((Vector2)points[i] - p).normalized;
            Vector2 d2 = (n - (Vector2)points[i]).normalized;

            // Get perpendicular vectors, to get line normals
            Vector2 normal1 = d1.Perpendicular();
            Vector2 normal2 = d2.Perpendicular();

            // Figure out angle between normals and opposite direction
            float angle = Vector2.Angle(normal1, normal2);
            float orginalAngle = angle;
            if (Vector2.Dot(d1, normal2) > 0) angle = 360 - angle;
            if (angle >= 270) angle = 360 - angle;

            if (angle < 180)
            {
                angle = 180 - angle;
                // Apply scale and slerp results
                float scale = 1 / Mathf.Sin(angle * 0.5f * Mathf.Deg2Rad);
                Vector2 slerp = Vector3.Slerp(normal1, normal2, 0.5f);

                normals[i] = slerp * scale;
            }
            else
            {
                normals[i] = Vector3.Slerp(normal1, normal2, 0.5f) / Mathf.Cos(orginalAngle * Mathf.Deg2Rad * 0.5f);
            }
        }

        return normals;
    }
}

public struct Sphere
{
    public Vector3 position;
    public float radius;

    /// <summary>
    /// Treats the ray as a segment of the given length and checks the discriminant of |origin +
    /// t*dir - position|² = radius². Only whether the infinite line hits the sphere is tested; t is
    /// not checked against 0..1, so a sphere behind the origin or beyond distance still returns
    /// true.
    /// </summary>
    public static bool Raycast(Ray ray, float distance, Vector3 position, float radius)
    {
        Vector3 dir = ray.direction * distance;

        // First get the roots
        float a, b, c;
        a = dir.x * dir.x + dir.y * dir.y + dir.z * dir.z;
        b = 2 * dir.x * (ray.origin.x - position.x) + 2 * dir.y * (ray.origin.y - position.y) + 2 * dir.z * (ray.origin.z - position.z);
        // c is |origin - position|² - radius², written out term by term.
        c = position.x * position.x + position.y * position.y + position.z * position.z + ray.origin.x * ray.origin.x + ray.origin.y * ray.origin.y + ray.origin.z * ray.origin.z + -2f * (position.x * ray.origin.x + position.y * ray.origin.y + position.z * ray.origin.z) - radius * radius;

        return (b * b - 4 * a * c) >= 0;
    }

    public Sphere(Vector3 position, float radius)
    {
        this.position = position;
        this.radius = radius;
    }

    public bool Raycast(Ray ray, float distance)
    {
        return Raycast(ray, distance, position, radius);
    }
}

public class Triangulator
{
    /// <summary>
    /// Builds a mesh centred on the points' bounds, with vertices in local space. center returns
    /// the world offset to place it at. Triangulate returns null for fewer than 3 points, which
    /// this does not check.
    /// </summary>
    public static Mesh CreateMesh(List<IntVector2> points, out Vector3 center)
    {
        // Convert points to vector3
        Vector3[] vertices = new Vector3[points.Count];
        for (int i = 0; i < points.Count; i++)
            vertices[i] = (Vector3)points[i];
        // Get bounds of the points
        Bounds bounds = BoundsUtilities.CreateBoundsFromVectors(vertices);
        // Recalculate verts to be in local space with respect to the mesh's center
        for (int i = 0; i < vertices.Length; i++)
            vertices[i] -= bounds.center;
        // Create triangles from the points
        int[] triangles = Triangulate(points);
        // Create the mesh
        Mesh mesh = new Mesh()
        {
            vertices = vertices,
            triangles = triangles,
            uv = new Vector2[vertices.Length]
        };
        // Calculate the normals
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        // Store the world space center of the mesh
        center = bounds.center;
        // Return the generated mesh
        return mesh;
    }

    /// <summary>
    /// Builds a closed ribbon between an outer and an inner outline, which must have equal length.
    /// The seam vertices are duplicated at the end so U can run from 0 to the full perimeter
    /// without wrapping back to 0.
    /// </summary>
    public static Mesh CreateMeshStrip(Vector2[] points, Vector2[] interiorPoints, float width, float textureScale)
    {
        // Get the counts of the points
        int count = points.Length;
        // Create the verts, triangles, uvs, and colors arrays
        Vector3[] vertices = new Vector3[(count + 1) * 2];
        Vector2[] uv = new Vector2[vertices.Length];
        Color[] colors = new Color[vertices.Length];
        // Two triangles per segment, including the closing one that uses the duplicated seam
        // vertices.
        int[] triangles = new int[points.Length * 6];
        // Create variables used to calculate scaling of the uvs
        float league = 0.0f;
        Vector2 previousPoint = points[points.Length - 1];
        for (int i = 0; i < points.Length; i++)
        {
            // Calculate amount of "league" between previous and current point
            league += Vector2.Distance(previousPoint, points[i]);
            previousPoint = points[i];
        }
        // league is the perimeter in texture repeats. A zero textureScale or a zero perimeter
        // gives a division by zero below.
        league /= textureScale;

        // Create variables used to correct uvs
        float texelPerPixel = league;
        // Scales U so the perimeter covers a whole number of repeats and the seam tiles. For
        // example, 3.6 repeats gives a factor of 4/3.6 ≈ 1.11.
        texelPerPixel = Mathf.Round(texelPerPixel) / texelPerPixel;
        float distance = 0;
        float pixelWidth = width * texelPerPixel;

        for (int i = 0; i < points.Length; i++)
        {
            // Calculate verticy indexes
            int vert0 = i * 2;
            int vert1 = vert0 + 1;
            int vert2 = vert0 + 2;
            // Create vertices
            vertices[vert0] = points[i];
            vertices[vert1] = interiorPoints[i];
            // Create uvs
            float x = distance * texelPerPixel;
            uv[vert0] = new Vector2(x, 0.0f);
            uv[vert1] = new Vector2(x, pixelWidth);
            // Create colors
            colors[vert0] = new Color(0, 0, 0, 0);
            colors[vert1] = new Color(1, 1, 1, 1);
            // Create triangles
            int triStart = i * 6;
            triangles[triStart + 0] = vert0;
            triangles[triStart + 1] = vert0 + 1;
            triangles[triStart + 2] = vert0 + 2;
            triangles[triStart + 3] = vert0 + 2;
            triangles[triStart + 4] = vert0 + 1;
            triangles[triStart + 5] = vert0 + 3;
            // Increment distance
            int postIndex = i + 1;
            if (postIndex < points.Length)
                distance += Vector2.Distance(points[i], points[postIndex]);
            else
                distance += Vector2.Distance(points[i], points[0]);
        }
        // Create last vertices and uvs using starting vertices
        vertices[vertices.Length - 2] = points[0];
        vertices[vertices.Length - 1] = interiorPoints[0];
        uv[vertices.Length - 2] = new Vector2(distance * texelPerPixel, 0.0f);
        uv[vertices.Length - 1] = new Vector2(distance * texelPerPixel, pixelWidth);
        colors[vertices.Length - 2] = new Color(0, 0, 0, 0);
        colors[vertices.Length - 1] = new Color(1, 1, 1, 1);
        // Create and return mesh
        return new Mesh()
        {
            vertices = vertices,
            triangles = triangles,
            colors = colors,
            uv = uv
        };
    }

    /// <summary>
    /// Fan triangulation from vertex 0, valid only for convex polygons. For 5 vertices it gives
    /// 0,1,2 / 0,2,3 / 0,3,4. Fewer than 3 vertices give a negative array size.
    /// </summary>
    public static int[] GetConvexTriangles(int vertexCount)
    {
        // Get the number of triangles in the convex polygon
        int triangles = vertexCount - 2;
        // Create indices for the triangles
        int[] output = new int[triangles * 3];
        for (int i = 0; i < triangles; i++)
        {
            int index = i * 3;
            output[index + 0] = 0;
            output[index + 1] = i + 1;
            output[index + 2] = i + 2;
        }
        // Return the array
        return output;
    }

    /// <summary>
    /// Create triangles from the given vertices
    /// </summary>
    public static int[] Triangulate(List<IntVector2> points)
    {
        // Get the point count
        int pointCount = points.Count;
        // If there are less than 3 points, return nothing
        if (pointCount < 3) 
            return null;
        // If there are exactly 3 points, return these indices
        if (pointCount == 3) 
            return new int[] { 0, 1, 2 };
        // Create a list of indices to return at the end
        List<int> indices = new List<int>();
        // Create a list of all verts, and define them all to go clockwise
        int[] vertexIndices = new int[points.Count];
        // Indices are ordered so the outline winds counter-clockwise; the output is reversed at the end.
        float area = 0;
        for (int p = pointCount - 1, q = 0; q < pointCount; p = q++)
        {
            Vector2 pv = (Vector2)points[p];
            Vector2 qv = (Vector2)points[q];
            area += pv.x * qv.y - qv.x * pv.y;
        }
        for (int i = 0; i < vertexIndices.Length; i++)
            vertexIndices[i] = area > 0 ? i : vertexIndices.Length - i - 1;
        // Iterate through the rest of the points and create triangles from them
        int vertexCount = pointCount;
        // Ear-clipping guard: if no ear is found in 2*n tries the polygon is treated as
        // degenerate, and the partial result is returned without the final reversal.
        int iterations = 2 * vertexCount;
        int triangles = 0;
        for (int i = vertexCount - 1; vertexCount > 2;)
        {
            // If we run into any problems, terminate the loop and return the indices
            if ((iterations--) <= 0) 
                return indices.ToArray();
            // Get indices of points of interest
            int v0 = i;
            if (vertexCount <= (v0)) 
                v0 = 0;
            i = v0 + 1;
            // The three candidate indices wrap around the shrinking vertexIndices range.
            if (vertexCount <= (i)) 
                i = 0;
            int v2 = i + 1;
            if (vertexCount <= (v2)) 
                v2 = 0;
            // Check if current triangle is a valif ear to clip
            if (Snip(points, v0, i, v2, vertexCount, vertexIndices))
            {
                // Fetch actual indices of vertexes
                int v0A = vertexIndices[v0];
                int v1A = vertexIndices[i];
                int v2A = vertexIndices[v2];
                // Add results to list
                indices.Add(v0A);
                indices.Add(v1A);
                indices.Add(v2A);
                triangles++;
                // Remove vertex pointer and continue triangulating polygon
                int w = i;
                // Removes the clipped ear tip by shifting the later indices down one.
                for (int v = i + 1; v < vertexCount; v++)
                {
                    vertexIndices[w] = vertexIndices[v];
                    w++;
                }
                vertexCount--;
                // The retry budget resets after each successful clip.
                iterations = 2 * vertexCount;
            }
        }
        // Reverse the indices, so they are the correct direction
        indices.Reverse();
        // Return the generated indices
        return indices.ToArray();
    }

    /// <summary>
    /// Create triangles from the given vertices
    /// </summary>
    public static int[] Triangulate(List<Vector2> points)
    {
        // Get the point count
        int pointCount = points.Count;
        // If there are less than 3 points, return nothing
        if (pointCount < 3) 
            return null;
        // If there are exactly 3 points, return these indices
        if (pointCount == 3) 
            return new int[] { 0, 1, 2 };
        List<int> indices = new List<int>();
        AddTrianglesToList(points, indices);
        // Convert list to array
        return indices.ToArray();
    }

    /// <summary>
    /// Builds a padded outline, but always returns null; callers get no indices. It also appends to
    /// the caller's points list.
    /// </summary>
    public static int[] Trianglulate(List<Vector2> points, float padding)
    {
        int pointCount = points.Count;
        if (pointCount < 3)
            return null;

        // Extend points outward, using the padding provided
        List<Vector2> paddingPoints = new List<Vector2>(points.Count);
        for (int i = 0; i < points.Count; i++)
        {
            // Get neighbor points
            Vector2 prev = (i > 0) ? points[i - 1] : points[points.Count - 1];
            Vector2 next = (i < points.Count - 1) ? points[i + 1] : points[0];

            // Get direction normals
            Vector2 n1 = (points[i] - prev).normalized.Perpendicular();
            Vector2 n2 = (next - points[i]).normalized.Perpendicular();

            // Get final offset
            Vector2 offset = Vector3.Slerp(n1, n2, 0.5f) * Mathf.Cos(Vector2.Angle(n1, n2) * 0.5f * Mathf.Deg2Rad);

            // Create a padded point
            Vector2 paddedPoint = points[i] + offset * padding;
            // Add point to calculate list
            paddingPoints.Add(paddedPoint);
        }

        // Add padded points to beginning of list
        for (int i = 0; i < 2; i++)
        {
            points.Add(points[points.Count - 1]);

            for (int j = 0; j < paddingPoints.Count; j++)
                points.Add(paddingPoints[j]);
        }
        pointCount++;

        // Create triangles from padded list
        List<int> indices = new List<int>();
        AddTrianglesToList(paddingPoints, indices);

        // Increment all indices by the beginning offset
        int triOffset = pointCount * 2;
        for (int i = 0; i < indices.Count; i++)
            indices[i] += triOffset;

        // Create triangle strips
        for (int i = 1; i < points.Count; i++)
        {
            // Triangle 1
            indices.Add(i - 1);
            indices.Add(i);
            indices.Add(i + pointCount - 1);
            // Triangle 2
            indices.Add(i);
            indices.Add(i + pointCount);
            indices.Add(i + pointCount - 1);
        }

        return null;
    }

    /// <summary>
    /// Ear clipping as in Triangulate(List&lt;IntVector2&gt;), but appending into the caller's
    /// list. The whole list is reversed at the end, including any entries already in it.
    /// </summary>
    private static void AddTrianglesToList(List<Vector2> points, List<int> indices)
    {
        // Get the point count
        int pointCount = points.Count;
        // If there are less than 3 points, return nothing
        if (pointCount < 3)
            return;
        // If there are exactly 3 points, return these indices
        if (pointCount == 3)
        {
            indices.Add(0);
            indices.Add(1);
            indices.Add(2);
            return;
        }
        // Create a list of all verts, and define them all to go clockwise
        int[] vertexIndices = new int[points.Count];
        float area = 0;
        for (int p = pointCount - 1, q = 0; q < pointCount; p = q++)
            area += points[p].x * points[q].y - points[q].x * points[p].y;
        for (int i = 0; i < vertexIndices.Length; i++)
            vertexIndices[i] = area > 0 ? i : vertexIndices.Length - i - 1;
        // Iterate through the rest of the points and create triangles from them
        int vertexCount = pointCount;
        int iterations = 2 * vertexCount;
        int triangles = 0;
        for (int i = vertexCount - 1; vertexCount > 2;)
        {
            // If we run into any problems, terminate the loop and return the indices
            if ((iterations--) <= 0) 
                return;
            // Get indices of points of interest
            int v0 = i;
            if (vertexCount <= (v0)) 
                v0 = 0;
            i = v0 + 1;
            if (vertexCount <= (i)) 
                i = 0;
            int v2 = i + 1;
            if (vertexCount <= (v2)) 
                v2 = 0;
            // Check if current triangle is a valif ear to clip
            if (Snip(points, v0, i, v2, vertexCount, vertexIndices))
            {
                // Fetch actual indices of vertexes
                int v0A = vertexIndices[v0];
                int v1A = vertexIndices[i];
                int v2A = vertexIndices[v2];
                // Add results to list
                indices.Add(v0A);
                indices.Add(v1A);
                indices.Add(v2A);
                triangles++;
                // Remove vertex pointer and continue triangulating polygon
                int w = i;
                for (int v = i + 1; v < vertexCount; v++)
                {
                    vertexIndices[w] = vertexIndices[v];
                    w++;
                }
                vertexCount--;
                iterations = 2 * vertexCount;
            }
        }
        // Reverse the indices, so they are the correct direction
        indices.Reverse();
    }

    /// <summary>
    /// True when u, v, w form a counter-clockwise, non-degenerate ear with no other remaining
    /// vertex inside it. Points equal to a corner are ignored so duplicates do not block a clip.
    /// </summary>
    private static bool Snip(List<IntVector2> points, int u, int v, int w, int n, int[] V)
    {
        int p;
        Vector2 A = (Vector2)points[V[u]];
        Vector2 B = (Vector2)points[V[v]];
        Vector2 C = (Vector2)points[V[w]];

        // Rejects clockwise and collinear corners; such corners are reflex and cannot be ears.
        if (Mathf.Epsilon > (B.x - A.x) * (C.y - A.y) - (B.y - A.y) * (C.x - A.x))
            return false;

        for (p = 0; p < n; p++)
        {
            if (p == u || p == v || p == w)
                continue;

            Vector2 P = (Vector2)points[V[p]];

            if (Mathf.Approximately(P.x, A.x) && Mathf.Approximately(P.y, A.y)) continue;
            if (Mathf.Approximately(P.x, B.x) && Mathf.Approximately(P.y, B.y)) continue;
            if (Mathf.Approximately(P.x, C.x) && Mathf.Approximately(P.y, C.y)) continue;

            if (InsideTriangle(A, B, C, P))
                return false;
        }

        return true;
    }

    private static bool Snip(List<Vector2> points, int u, int v, int w, int n, int[] V)
    {
        // Create helper variables
        int p;
        Vector2 A = points[V[u]];
        Vector2 B = points[V[v]];
        Vector2 C = points[V[w]];

        // Check if triangle is clockwise
        if (Mathf.Epsilon > (B.x - A.x) * (C.y - A.y) - (B.y - A.y) * (C.x - A.x))
            return false;

        for (p = 0; p < n; p++)
        {
            if (p == u || p == v || p == w)
                continue;

            Vector2 P = points[V[p]];

            if (Mathf.Approximately(P.x, A.x) && Mathf.Approximately(P.y, A.y)) continue;
            if (Mathf.Approximately(P.x, B.x) && Mathf.Approximately(P.y, B.y)) continue;
            if (Mathf.Approximately(P.x, C.x) && Mathf.Approximately(P.y, C.y)) continue;

            if (InsideTriangle(A, B, C, P))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Edge-sign test. Points on an edge count as inside, and counter-clockwise order of A, B, C is
    /// assumed.
    /// </summary>
    private static bool InsideTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P)
    {
        float ax, ay, bx, by, cx, cy, apx, apy, bpx, bpy, cpx, cpy;
        float cCROSSap, bCROSScp, aCROSSbp;

        ax = C.x - B.x; ay = C.y - B.y;
        bx = A.x - C.x; by = A.y - C.y;
        cx = B.x - A.x; cy = B.y - A.y;
        apx = P.x - A.x; apy = P.y - A.y;
        bpx = P.x - B.x; bpy = P.y - B.y;
        cpx = P.x - C.x; cpy = P.y - C.y;

        aCROSSbp = ax * bpy - ay * bpx;
        cCROSSap = cx * apy - cy * apx;
        bCROSScp = bx * cpy - by * cpx;

        return ((aCROSSbp >= 0.0f) && (bCROSScp >= 0.0f) && (cCROSSap >= 0.0f));
    }
}

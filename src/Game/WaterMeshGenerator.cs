/*
 * Builds a water mesh from a closed 2D outline. The outline and a copy offset by foamSkirtOffset
 * against each point's normal are triangulated together. Each vertex's colour stores its scaled
 * distance to the outline in red and to the offset skirt in green. A separate strip between the
 * outline and the skirt is then combined with the surface as a second submesh, and the combined
 * mesh is returned.
 */
using System;
using System.Collections.Generic;
using TriangleNet.Geometry;
using TriangleNet.Meshing;
using UnityEngine;

namespace Game
{
    [Serializable]
    public class WaterMeshGenerator
    {
        /// <summary>
        /// Caps triangle area during triangulation; smaller values add vertices and give smoother
        /// colour gradients.
        /// </summary>
        public float maximumTriangleArea = 2.0f;
        public float foamSkirtOffset = 1.0f;
        public float maxFoamSkirtDistance = 1.0f;
        /// <summary>
        /// Divides the distance to the outline for the red channel; Color does not clamp, so
        /// farther vertices get values above 1.
        /// </summary>
        public float maxEdgeDistance = 4.0f;
        public float foamSkirtTextureScale = 1.0f;

        public Mesh GetWaterMesh(Vector2[] points)
        {
            List<Vertex> waterSurfaceVertices = new List<Vertex>(points.Length);

            for (int i = 0; i < points.Length; i++)
            {
                Vertex v = new Vertex(points[i].x, points[i].y);
                waterSurfaceVertices.Add(v);
            }

            // Prepare the polygon we are going to triangulate
            TriangleNet.Geometry.Polygon polygon = new TriangleNet.Geometry.Polygon(points.Length);

            polygon.Add(new Contour(waterSurfaceVertices));

            List<Vertex> foamSkirtVertices = new List<Vertex>(points.Length);

            // normals[i] pairs with points[i]; the skirt loop below relies on that indexing.
            Vector2[] normals = Polygon.GetPolygonNormals(points);

            Vector2[] skirtVertexPositions = new Vector2[points.Length];

            for (int i = 0; i < normals.Length; i++)
            {
                // Example: point (0,0), normal (0,1) and offset 1 give a skirt vertex at (0,-1).
                Vector2 skirtVertex = points[i] + (normals[i] * -foamSkirtOffset);
                skirtVertexPositions[i] = skirtVertex;
                foamSkirtVertices.Add(new Vertex(skirtVertex.x, skirtVertex.y));
            }

            polygon.Add(new Contour(foamSkirtVertices));

            // Conforming Delaunay and the area limit can insert extra vertices, so the mesh may
            // have more vertices than the two contours.
            var constraint = new ConstraintOptions() { ConformingDelaunay = true };
            var quality = new QualityOptions() { MaximumArea = maximumTriangleArea };

            // Do the triangulation, depending on the current options
            var mesh = polygon.Triangulate(constraint, quality);

            // Convert the mesh to vertex and index arrays
            Vector3[] vertices = new Vector3[mesh.Vertices.Count];
            Vector2[] uvs = new Vector2[vertices.Length];
            Color[] colors = new Color[vertices.Length];

            // Arrays are indexed by v.ID, so every ID must lie in 0..Count-1.
            foreach (TriangleNet.Geometry.Vertex v in mesh.Vertices)
            {
                vertices[v.ID] = new Vector3((float)v.X, (float)v.Y, 0);
                // UVs are the planar XY position, so textures map in the mesh's local units.
                uvs[v.ID] = vertices[v.ID];
                // Example: a vertex 2 units from the outline with maxEdgeDistance 4 gets red 0.5.
                colors[v.ID] = new Color(
                    GetDistanceToPerimeter(points, vertices[v.ID]) / maxEdgeDistance,
                    GetDistanceToPerimeter(skirtVertexPositions, vertices[v.ID]) / maxFoamSkirtDistance, 0, 0);
            }

            int[] triangles = new int[mesh.Triangles.Count * 3];

            int i3 = 0;
            // Emits vertices in 0,2,1 order, reversing the library's winding for every triangle.
            foreach (TriangleNet.Topology.Triangle t in mesh.Triangles)
            {
                triangles[i3] = t.GetVertexID(0);
                i3++;

                triangles[i3] = t.GetVertexID(2);
                i3++;

                triangles[i3] = t.GetVertexID(1);
                i3++;
            }

            Mesh newMesh = new Mesh();

            newMesh.vertices = vertices;
            newMesh.triangles = triangles;
            newMesh.colors = colors;
            newMesh.uv = uvs;

            Mesh foamSkirt = Triangulator.CreateMeshStrip(points, skirtVertexPositions, foamSkirtOffset, foamSkirtTextureScale);

            Mesh combinedMesh = new Mesh();
            // mergeSubMeshes is false, so the surface and the skirt stay as submeshes 0 and 1 and
            // can use separate materials. The skirt is shifted 0.1 toward -z.
            combinedMesh.CombineMeshes(new CombineInstance[]
            {
                new CombineInstance { mesh = newMesh, transform = Matrix4x4.identity },
                new CombineInstance { mesh = foamSkirt, transform = Matrix4x4.TRS(new Vector3(0, 0, -0.1f), Quaternion.identity, Vector3.one) },
            }, false, true, false);

            combinedMesh.RecalculateNormals();
            combinedMesh.RecalculateBounds();

            return combinedMesh;
        }

        /// <summary>
        /// Treats perimeter as a closed loop and returns the shortest distance to any edge. It
        /// returns 0 when the nearest edge's PointIsInside test is true. An empty perimeter throws
        /// at the first index.
        /// </summary>
        protected float GetDistanceToPerimeter(Vector2[] perimeter, Vector2 point)
        {
            float distanceToPerimeterSqr = float.MaxValue;
            bool isPointInsidePerimeter = false;

            // Starting from the last point makes the first edge the closing edge, from the last
            // point back to the first.
            Vector2 previousPerimeterPoint = perimeter[perimeter.Length - 1];

            for (int i = 0; i < perimeter.Length; i++)
            {
                Vector2 closestPoint = Line2D.GetClosestPoint(previousPerimeterPoint, perimeter[i], point);

                float sqrDistanceToClosestPoint = (point - closestPoint).SqrMagnitude();

                // The comparison is strict, so on a tie the earlier edge decides the inside flag.
                if (sqrDistanceToClosestPoint < distanceToPerimeterSqr)
                {
                    distanceToPerimeterSqr = sqrDistanceToClosestPoint;
                    isPointInsidePerimeter = Line2D.PointIsInside(previousPerimeterPoint, perimeter[i], point);
                }

                previousPerimeterPoint = perimeter[i];
            }

            if (isPointInsidePerimeter)
                return 0;

            // Compares squared distances in the loop and takes the square root only once, here.
            return Mathf.Sqrt(distanceToPerimeterSqr);
        }
    }
}

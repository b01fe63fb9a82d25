using System.Collections.Generic;
using UnityEngine;
using Utilities;

namespace Game
{
	/// <summary>
	/// Builds one mesh from the collider polygon: an edge wall, a bottom supplied by the subclass,
	/// and a top cutout.
	/// </summary>
	[RequireComponent(typeof(PolygonCollider2D))]
	public abstract class Pit : MonoBehaviour
	{
		/// <summary>
		/// The color of the pits edge polygon that touches the top surface.
		/// </summary>
		public Color topColor;

		/// <summary>
		/// The color of the pits edge polygon that goes into the depth of the pit.
		/// </summary>
		public Color bottomColor;

		public float depth;

		public void Refresh()
		{
			MeshFilter meshFilter = GetComponent<MeshFilter>();
			// Without both a MeshFilter and a MeshRenderer there is nothing to draw into, so the
			// mesh is left unchanged.
			if (meshFilter == null)
				return;

			MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
			if (meshRenderer == null)
				return;

			Mesh mesh = new Mesh();

			List<CombineInstance> combineInstances = new List<CombineInstance>(4);
			combineInstances.Add(new CombineInstance { mesh = CreateEdgeMesh(meshRenderer.sharedMaterials[0].mainTextureScale.x), transform = Matrix4x4.identity });

			CreateBottomMesh(combineInstances);

			combineInstances.Add(new CombineInstance { mesh = CreateCutoutMesh(), transform = Matrix4x4.identity });

			// Submeshes are kept separate (mergeSubMeshes false), so each combined part maps to
			// its own material slot.
			mesh.CombineMeshes(combineInstances.ToArray(), false, true, false);
			meshFilter.sharedMesh = mesh;

		}
		protected abstract void CreateBottomMesh(List<CombineInstance> combineInstances);

		/// <summary>
		/// Vertex layout: top ring at 0..n with index n repeating point 0, bottom ring at n+1..2n+1
		/// with the last index repeating point 0 at depth; the duplicate lets the texture wrap end
		/// at the full loop length.
		/// </summary>
		protected Mesh CreateEdgeMesh(float uvScaleX)
		{
			Vector2[] polyPoints = GetComponent<PolygonCollider2D>().points;

			Vector3[] vertices = new Vector3[(polyPoints.Length * 2) + 2];
			Vector2[] uvs = new Vector2[vertices.Length];
			Color[] colors = new Color[vertices.Length];
			int[] triangles = new int[polyPoints.Length * 6];

			float totalPolygonLength = 0;
			// Stores cumulative path length as the top u coordinate; uvs[0] stays 0 as the start
			// of the loop.
			for (int i = 1; i < polyPoints.Length; i++)
			{
				totalPolygonLength += Vector2.Distance(polyPoints[i - 1], polyPoints[i]);
				uvs[i].Set(totalPolygonLength, 0);
			}
			totalPolygonLength += Vector2.Distance(polyPoints[polyPoints.Length - 1], polyPoints[0]);

			Vector2 startPoint = polyPoints[0];
			// Round the uv X scale to a multiple of the uv.x scale of the texture material so that the texture can tile perfectly.
			float roundedUvScaleX = Mathf.Round(totalPolygonLength / uvScaleX) * uvScaleX / totalPolygonLength;

			vertices[polyPoints.Length] = new Vector3(startPoint.x, startPoint.y);
			vertices[vertices.Length - 1] = new Vector3(startPoint.x, startPoint.y, depth);
			uvs[polyPoints.Length].Set(totalPolygonLength * roundedUvScaleX, 0);
			uvs[uvs.Length - 1].Set(totalPolygonLength * roundedUvScaleX, depth);
			colors[polyPoints.Length] = topColor;
			colors[uvs.Length - 1] = bottomColor;

			for (int i = 0; i < polyPoints.Length; i++)
			{
				// Set the position and uv of the top edge vertices.
				vertices[i] = polyPoints[i];
				// Set the position, uv and color of the bottom edge vertices.
				vertices[i + polyPoints.Length + 1].Set(polyPoints[i].x, polyPoints[i].y, depth);
				uvs[i] *= roundedUvScaleX;
				uvs[i + polyPoints.Length + 1].Set(uvs[i].x, depth);
				colors[i] = topColor;
				colors[i + polyPoints.Length + 1] = bottomColor;

				// Add triangle indices for each progressiong pair of left and right edge vertices to a new quad.
				int j = i * 6;
				triangles[j + 0] = i;
				triangles[j + 1] = i + polyPoints.Length + 1;
				triangles[j + 2] = i + 1;
				triangles[j + 3] = i + 1;
				triangles[j + 4] = i + polyPoints.Length + 1;
				triangles[j + 5] = i + polyPoints.Length + 2;
			}

			// Create the edge mesh.
			Mesh mesh = new Mesh
			{
				vertices = vertices,
				triangles = triangles,
				uv = uvs,
				colors = colors
			};

			// Recalculate the mesh normals and bounds.
			mesh.RecalculateNormals();
			mesh.RecalculateBounds();

			// Smooth normals at the polygon edge vertices.
			Vector3[] normals = mesh.normals;
			// The seam vertices are split, so their normals are averaged to hide the seam shading.
			Vector3 averageedNormal = Vector3.Slerp(normals[0], normals[polyPoints.Length], 0.5f);
			normals[0] = averageedNormal;
			normals[polyPoints.Length] = averageedNormal;
			normals[polyPoints.Length + 1] = averageedNormal;
			normals[normals.Length - 1] = averageedNormal;
			mesh.normals = normals;

			return mesh;
		}

		protected Mesh CreateCutoutMesh()
		{
			Vector2[] polyPoints = GetComponent<PolygonCollider2D>().points;

			List<Vector2> triangulationPolyPoints = new List<Vector2>(polyPoints);
			// Reversed so the triangulated cutout faces the opposite way to the source winding;
			// vertices and uvs use the reversed order to match the indices.
			triangulationPolyPoints.Reverse();

			int[] triangleIndices = Triangulator.Triangulate(triangulationPolyPoints);
			Vector3[] vertices = new Vector3[polyPoints.Length];
			for (int i = 0; i < vertices.Length; i++)
			{
				vertices[i] = triangulationPolyPoints[i];
			}

			Mesh mesh = new Mesh
			{
				vertices = vertices,
				triangles = triangleIndices,
				uv = triangulationPolyPoints.ToArray()
			};

			mesh.RecalculateNormals();
			mesh.RecalculateBounds();

			return mesh;
		}

		protected void OnDrawGizmos()
		{
			Gizmos.matrix = transform.localToWorldMatrix;
			Gizmos.color = Color.blue;

			Vector2[] points = GetComponent<PolygonCollider2D>().points;
			Vector3 prevPoint = new Vector3(points[points.Length - 1].x, points[points.Length - 1].y, depth);
			for (int i = 0; i < points.Length; i++)
			{
				Vector3 point = new Vector3(points[i].x, points[i].y, depth);
				Gizmos.DrawLine(prevPoint, point);
				prevPoint = point;
			}
		}
	}
}

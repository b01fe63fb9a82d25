// Stand-in for the engine's meshes: vertex data, sub-meshes, combining, bounds and normals are really
// computed; nothing is uploaded or drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public int subMeshIndex { get; set; }
		public Matrix4x4 transform { get; set; }
	}

	public sealed class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
		Vector2[] _uv = new Vector2[0];
		Color[] _colors = new Color[0];
		List<int[]> _subMeshes = new List<int[]> { new int[0] };

		// Read as copies, as the engine gives them.
		public Vector3[] vertices { get { return (Vector3[])_vertices.Clone (); } set { _vertices = Copy (value); } }
		/// <summary>
		/// There is no length check on normals, uv or colors here, while Unity rejects an array
		/// whose length differs from the vertex count and logs an error.
		/// </summary>
		public Vector3[] normals { get { return (Vector3[])_normals.Clone (); } set { _normals = Copy (value); } }
		public Vector2[] uv { get { return (Vector2[])_uv.Clone (); } set { _uv = Copy (value); } }
		public Color[] colors { get { return (Color[])_colors.Clone (); } set { _colors = Copy (value); } }
		/// <summary>All sub-meshes' triangles in order; setting it leaves one sub-mesh.</summary>
		public int[] triangles { get { return _subMeshes.SelectMany (t => t).ToArray (); } set { _subMeshes = new List<int[]> { Copy (value) }; RecalculateBounds (); } }
		public int subMeshCount { get { return _subMeshes.Count; } }
		public Bounds bounds { get; set; }

		static T[] Copy<T> (T[] values) { return values == null ? new T[0] : (T[])values.Clone (); }

		/// <summary>
		/// hasLightmapData is ignored here, while Unity uses it to apply each instance's lightmap
		/// scale and offset to the lightmap UVs.
		/// </summary>
		public void CombineMeshes (CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices) { CombineMeshes (combine, mergeSubMeshes, useMatrices, false); }

		/// <summary>Concatenates each instance's vertex data (moved by its transform when useMatrices) and its
		/// sub-mesh's triangles, as one sub-mesh (mergeSubMeshes) or one sub-mesh per instance.</summary>
		public void CombineMeshes (CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices, bool hasLightmapData)
		{
			var vertices = new List<Vector3> (); var normals = new List<Vector3> ();
			var uv = new List<Vector2> (); var colors = new List<Color> ();
			var subMeshes = new List<int[]> ();
			bool anyNormals = combine.Any (c => c.mesh._normals.Length > 0), anyUV = combine.Any (c => c.mesh._uv.Length > 0), anyColors = combine.Any (c => c.mesh._colors.Length > 0);
			foreach (var c in combine)
			{
				Mesh m = c.mesh;
				int offset = vertices.Count, n = m._vertices.Length;
				vertices.AddRange (useMatrices ? m._vertices.Select (v => c.transform.MultiplyPoint (v)) : m._vertices);
				if (anyNormals) normals.AddRange (Enumerable.Range (0, n).Select (i => i < m._normals.Length ? (useMatrices ? c.transform.MultiplyVector (m._normals[i]).normalized : m._normals[i]) : Vector3.zero));
				if (anyUV) uv.AddRange (Enumerable.Range (0, n).Select (i => i < m._uv.Length ? m._uv[i] : Vector2.zero));
				if (anyColors) colors.AddRange (Enumerable.Range (0, n).Select (i => i < m._colors.Length ? m._colors[i] : Color.white));
				subMeshes.Add (m._subMeshes[c.subMeshIndex].Select (t => t + offset).ToArray ());
			}
			_vertices = vertices.ToArray (); _normals = normals.ToArray (); _uv = uv.ToArray (); _colors = colors.ToArray ();
			_subMeshes = mergeSubMeshes || subMeshes.Count == 0 ? new List<int[]> { subMeshes.SelectMany (t => t).ToArray () } : subMeshes;
			RecalculateBounds ();
		}

		public void RecalculateBounds ()
		{
			if (_vertices.Length == 0) { bounds = new Bounds (Vector3.zero, Vector3.zero); return; }
			Vector3 min = _vertices[0], max = _vertices[0];
			foreach (var v in _vertices) { min = Vector3.Min (min, v); max = Vector3.Max (max, v); }
			bounds = new Bounds ((min + max) * 0.5f, max - min);
		}

		/// <summary>Each vertex's normal: the normalised sum of its triangles' area-weighted face normals.</summary>
		public void RecalculateNormals ()
		{
			var normals = new Vector3[_vertices.Length];
			int[] triangles = this.triangles;
			for (int i = 0; i + 2 < triangles.Length; i += 3)
			{
				Vector3 face = Vector3.Cross (_vertices[triangles[i + 1]] - _vertices[triangles[i]], _vertices[triangles[i + 2]] - _vertices[triangles[i]]);
				for (int k = 0; k < 3; k++) normals[triangles[i + k]] += face;
			}
			_normals = normals.Select (n => n.normalized).ToArray ();
		}
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}
}

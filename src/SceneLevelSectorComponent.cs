/*
 * A mesh-bearing piece of a scene sector whose 2D collider is rebuilt from its mesh's vertices,
 * adding the collider component when it is missing.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class SceneLevelSectorComponent : LevelGeometry.SceneLevelSectorComponentInternal
{
	public SceneLevelSector sector { get { return _sector; } }

	public void RecalculateCollider(SceneLevelSectorComponentCollisionType type)
	{
		var vertices = GetMesh().vertices;

		// Create the new collider
		if (type == SceneLevelSectorComponentCollisionType.Edge)
		{
			var collider = GetComponent<EdgeCollider2D>();

			if (collider == null)
			{
				collider = gameObject.AddComponent<EdgeCollider2D>();
			}

			// Only the first two mesh vertices are used, and the conversion to Vector2 drops their
			// z.
			collider.points = new Vector2[] { vertices[0], vertices[1] };
		}
		else
		{
			var collider = GetComponent<PolygonCollider2D>();

			if (collider == null)
			{
				collider = gameObject.AddComponent<PolygonCollider2D>();
			}

			var positions = new Vector2[vertices.Length];
			for (int i = 0; i < positions.Length; i++)
			{
				// Vertices are copied in mesh order, and the conversion drops z.
				positions[i] = vertices[i];
			}

			collider.points = positions;
		}
	}

	protected override Mesh GetMesh()
	{
		return GetComponent<MeshFilter>().sharedMesh;
	}

	protected override void SetMesh(Mesh mesh)
	{
		GetComponent<MeshFilter>().sharedMesh = mesh;

		var collider = GetComponent<MeshCollider>();
		if (collider)
		{
			// Any MeshCollider is destroyed immediately whenever the mesh is replaced.
			DestroyImmediate(collider);
		}
	}
}

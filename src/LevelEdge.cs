using ClipperLib;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A directed edge from vertex0 to vertex1 belonging to one sector; the edge running the other way,
/// if any, belongs to the neighboring sector.
/// </summary>
[System.Serializable]
public class LevelEdge : LevelGeometry.LevelEdgeInternal
{
	public LevelSector sector { get { return GetSector(_sectorIndex); } }
	public LevelVertex vertex0 { get { return GetVertex(_vertexIndex0); } }
	public LevelVertex vertex1 { get { return GetVertex(_vertexIndex1); } }
	public IntLine2D line { get { return new IntLine2D(vertex0.point, vertex1.point); } }
	/// <summary>
	/// Null when no edge runs from vertex1 back to vertex0, meaning this edge borders no other
	/// sector.
	/// </summary>
	public LevelEdge reverse { get { return GetEdge(GetEdgeId(_vertexIndex1, _vertexIndex0)); } }

	public void Split()
	{
		// The midpoint is rounded into integer coordinates, so splitting a very short edge can
		// land on an endpoint and do nothing.
		var point = Vector2.Lerp((Vector2)vertex0.point, (Vector2)vertex1.point, 0.5f);
		Split(new IntVector2(point));
	}

	public void Split(IntVector2 point)
	{
		// Don't split the edge if we're trying to split it at a vertex
		if (point == vertex0.point || point == vertex1.point)
		{
			return;
		}

		// Don't split an edge if there's a vertex there already. We don't want random vertices!
		if (GetVertex(point) != null)
		{
			return;
		}

		// Register an undo
		RegisterUndo("Split Edge");

		// Fetched before either split, because splitting changes which edges connect these
		// vertices.
		var edge = this.reverse;

		// If we have a valid edge, split split it at the point
		if (edge != null)
		{
			// This needs to happen first, so that we don't find this edge when we search the sector
			edge.SectorSplit(point);
		}

		// Split our edge on the sector
		SectorSplit(point);

		// Refresh the geometry
		this.sector.RefreshSceneSector(false, true);

		if (edge != null)
		{
			// The neighbor's sector is refreshed too, since its outline gained the same new
			// vertex.
			edge.sector.RefreshSceneSector(false, true);
		}
	}

	/// <summary>
	/// Walls are only built on the lower side of a height step, so each step gets one wall rather
	/// than two.
	/// </summary>
	public void AddWallConfigurationToList(List<SceneLevelSectorComponentWallConfiguration> configurations)
	{
		var sector = this.sector;

		if (sector == null)
		{
			return;
		}

		var neighborEdge = this.reverse;

		if (neighborEdge == null || neighborEdge.sector == null)
		{
			return;
		}

		// Add a wall if our neighbor is on the ground and we are not
		if (sector.floorHeight < neighborEdge.sector.floorHeight)
		{
			var roof = CreateMesh(sector.floorHeight, neighborEdge.sector.floorHeight, neighborEdge.sector.floorHeight, out Vector3 center);

			// Falls back to the neighbor's material so a wall sampled from either side keeps a
			// material.
			var material = _wallMaterial;
			if (material == null)
			{
				material = neighborEdge._wallMaterial;
			}

			configurations.Add(new SceneLevelSectorComponentWallConfiguration(roof, center, material, 12));
		}
	}

	/// <summary>
	/// Walks walls in the same order and condition as AddWallConfigurationToList, so index must
	/// match that order; returns the next wall index.
	/// </summary>
	public int SampleWallMaterialFromList(SceneLevelSector sceneSector, int index)
	{
		var sector = this.sector;

		if (sector == null)
		{
			return index;
		}

		var neighborEdge = this.reverse;

		if (neighborEdge == null || neighborEdge.sector == null)
		{
			return index;
		}

		// Add a wall if our neighbor is on the ground and we are not
		if (sector.floorHeight < neighborEdge.sector.floorHeight)
		{
			this._wallMaterial = sceneSector.GetWallMaterial(index);
			index++;
		}

		return index;
	}

	public override int GetHashCode()
	{
		// XOR makes both directions of an edge hash alike, e.g. 3^5 and 5^3 are both 6.
		return _vertexIndex0 ^ _vertexIndex1;
	}

	/// <summary>
	/// Heights are integer units scaled by -1/32 onto z, so a floor of 64 sits at z = -2.
	/// </summary>
	protected Mesh CreateMesh(int floor, int ceiling, float height, out Vector3 center)
	{
		var vertices = new Vector3[4];
		var triangles = new int[6];

		AddQuadVertices(vertices, floor, ceiling, 0);
		AddQuadTriangles(triangles, 0, 0);

		var bounds = BoundsUtilities.CreateBoundsFromVectors(vertices);
		center = bounds.center;
		// The pivot's z is the given height, not the bounds center, so vertices are offset from
		// that plane.
		center.z = height * -0.03125f;

		for (int i = 0; i < vertices.Length; i++)
		{
			vertices[i] -= center;
		}

		var mesh = new Mesh
		{
			vertices = vertices,
			triangles = triangles,
			uv = new Vector2[vertices.Length],
		};

		mesh.RecalculateNormals();
		mesh.RecalculateBounds();

		return mesh;
	}

	protected void AddQuadVertices(Vector3[] vertices, int floor, int ceiling, int startIndex)
	{
		var v0 = vertex0.point;
		var v1 = vertex1.point;

		var edgeVertex0 = (Vector3)v0;
		var edgeVertex1 = (Vector3)v1;

		var edgeHeight0 = floor * -0.03125f;
		var edgeHeight1 = ceiling * -0.03125f;

		// Indices 0 and 1 are the top pair along the edge; the wall collider reads exactly these
		// two.
		vertices[startIndex]	  = new Vector3(edgeVertex0.x, edgeVertex0.y, edgeHeight1);
		vertices[startIndex + 1] = new Vector3(edgeVertex1.x, edgeVertex1.y, edgeHeight1);
		vertices[startIndex + 2] = new Vector3(edgeVertex0.x, edgeVertex0.y, edgeHeight0);
		vertices[startIndex + 3] = new Vector3(edgeVertex1.x, edgeVertex1.y, edgeHeight0);
	}

	protected void AddQuadTriangles(int[] triangles, int vertexStartIndex, int startIndex)
	{
		triangles[startIndex] = vertexStartIndex;
		triangles[startIndex + 1] = vertexStartIndex + 1;
		// Two triangles 0-1-3 and 0-3-2 cover the quad; their winding sets which side the
		// recalculated normals face.
		triangles[startIndex + 2] = vertexStartIndex + 3;
		triangles[startIndex + 3] = vertexStartIndex;
		triangles[startIndex + 4] = vertexStartIndex + 3;
		triangles[startIndex + 5] = vertexStartIndex + 2;
	}
}

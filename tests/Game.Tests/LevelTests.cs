using System.Collections.Generic;
using System.Linq;
using Game;
using UnityEngine;
using Xunit;

public class LevelTests
{
	// Level points are in 1/32 world units; AddShape takes a closed list (last point repeats the first).
	static List<IntVector2> Square(int x0, int y0, int x1, int y1)
	{
		return new List<IntVector2> { new IntVector2(x0, y0), new IntVector2(x1, y0), new IntVector2(x1, y1), new IntVector2(x0, y1), new IntVector2(x0, y0) };
	}

	static float Area(Vector3[] v, int[] t)
	{
		float area = 0;
		for (int i = 0; i < t.Length; i += 3)
			area += Mathf.Abs((v[t[i + 1]].x - v[t[i]].x) * (v[t[i + 2]].y - v[t[i]].y) - (v[t[i + 2]].x - v[t[i]].x) * (v[t[i + 1]].y - v[t[i]].y)) * 0.5f;
		return area;
	}

	static SceneLevelSectorComponent Floor(LevelSector sector)
	{
		return sector.sceneSector.GetComponentsInChildren<SceneLevelSectorComponent>().First(c => c.gameObject.name == "Floor");
	}

	static SceneLevelSectorComponent[] Walls(LevelSector sector)
	{
		return sector.sceneSector.GetComponentsInChildren<SceneLevelSectorComponent>().Where(c => c.gameObject.name.StartsWith("Wall_")).ToArray();
	}

	// Every edge and vertex is found again through the level's id tables, and every sector edge knows its sector.
	static void AssertConsistent(LevelGeometry level)
	{
		foreach (LevelEdge edge in level.edges)
			Assert.Same(edge, level.GetEdge(edge.vertex0.point, edge.vertex1.point));
		foreach (LevelSector sector in level.sectors)
		{
			Assert.Same(sector, level.sectors[sector.index]);
			foreach (LevelEdge edge in sector.GetEdges())
			{
				Assert.NotNull(edge);
				Assert.Same(sector, edge.sector);
			}
		}
		Assert.Equal(level.sectors.Count, Object.FindObjectsOfType<SceneLevelSector>().Length);
	}

	[Fact]
	public void AddShapeBuildsSectorsAndSplitsOverlaps()
	{
		StandIn.Host.Reset();
		LevelGeometry level = LevelGeometry.GetLevelGeometryInScene();

		level.AddShape(Square(0, 0, 128, 128));
		Assert.Single(level.sectors);
		LevelSector outer = level.sectors[0];
		SceneLevelSectorComponent floor = Floor(outer);
		Assert.Equal(11, floor.gameObject.layer);
		AssertFloorArea(outer, 16f);
		Assert.Equal(4, floor.GetComponent<PolygonCollider2D>().points.Length);

		// A shape inside the sector becomes a sector of its own and a hole in the outer one.
		level.AddShape(Square(32, 32, 64, 64));
		Assert.Equal(2, level.sectors.Count);
		LevelSector inner = level.sectors.First(s => s != outer);
		Assert.Single(outer.holes);
		Assert.Empty(inner.holes);
		AssertFloorArea(outer, 15f);
		Assert.Same(Floor(inner).GetComponent<Collider2D>(), Physics2D.OverlapPoint(new Vector2(1.5f, 1.5f), 2048));
		Assert.Empty(Walls(outer));

		// Raising the inner floor puts a wall on each edge of the hole, on the lower side.
		inner.floorHeight = 32;
		Assert.Equal(-1f, inner.sceneSector.transform.position.z, 5);
		SceneLevelSectorComponent[] walls = Walls(outer);
		Assert.Equal(4, walls.Length);
		Assert.All(walls, w => Assert.Equal(12, w.gameObject.layer));
		Assert.All(walls, w => Assert.Equal(2, w.GetComponent<EdgeCollider2D>().points.Length));
		Assert.Empty(Walls(inner));

		// A shape across the outer corner splits it: its remainder keeps the hole.
		level.AddShape(Square(96, 96, 160, 160));
		Assert.Equal(4, level.sectors.Count);
		Assert.Single(outer.holes);
		AssertFloorArea(outer, 14f);
		Assert.Equal(1, level.sectors.Count(s => s.ContainsPoint(new IntVector2(112, 112))));
		Assert.Equal(1, level.sectors.Count(s => s.ContainsPoint(new IntVector2(144, 144))));
		AssertConsistent(level);
	}

	[Fact]
	public void EditingKeepsTablesConsistent()
	{
		StandIn.Host.Reset();
		LevelGeometry level = LevelGeometry.GetLevelGeometryInScene();
		level.AddShape(Square(0, 0, 64, 64));
		level.AddShape(Square(64, 0, 128, 64));
		Assert.Equal(2, level.sectors.Count);
		LevelSector left = level.sectors.First(s => s.ContainsPoint(new IntVector2(16, 16)));
		LevelSector right = level.sectors.First(s => s != left);
		AssertConsistent(level);

		// Splitting the shared edge adds the vertex to both sectors.
		LevelEdge shared = left.GetEdges().First(e => e.reverse != null);
		shared.Split();
		Assert.Equal(5, left.shape.edges);
		Assert.Equal(5, right.shape.edges);
		Assert.Equal(5, Floor(left).GetComponent<PolygonCollider2D>().points.Length);
		AssertConsistent(level);

		// Deleting that vertex again joins its edges in both sectors.
		LevelVertex added = level.vertices.First(v => v.point == new IntVector2(64, 32));
		level.DeleteVertex(added);
		Assert.Equal(4, left.shape.edges);
		Assert.Equal(4, right.shape.edges);
		Assert.Equal(4, Floor(right).GetComponent<PolygonCollider2D>().points.Length);
		AssertConsistent(level);

		level.MergeSectors(left, new List<LevelSector> { right });
		Assert.Single(level.sectors);
		Assert.All(left.GetEdges(), e => Assert.Null(e.reverse));
		AssertFloorArea(left, 8f);
		AssertConsistent(level);

		level.DeleteSector(left);
		Assert.Empty(level.sectors);
		Assert.Empty(level.edges);
		Assert.Empty(level.vertices);
		AssertConsistent(level);
	}

	[Fact]
	public void RockRefreshBuildsSeededMesh()
	{
		StandIn.Host.Reset();
		var rockObject = new GameObject("Rock");
		MeshFilter filter = rockObject.AddComponent<MeshFilter>();
		rockObject.AddComponent<MeshRenderer>();
		Rock rock = rockObject.AddComponent<Rock>();
		rock.path = new LinearPath { transform = rock.transform };
		rock.path.Initialize();
		rock.path[0].SetPosition(new Vector3(0, 0, 0));
		rock.path[1].SetPosition(new Vector3(4, 0, 0));
		rock.path.AddPointAtEnd(new Vector3(4, 4, 0));
		rock.path.AddPointAtEnd(new Vector3(0, 4, 0));
		rock.path.loop = true;
		rock.height = 2;
		rock.collisionHeight = 1;
		var jitter = new RockSubdivisionConfiguration { perimeterPointHeightRange = new FloatRange(0, 0.1f), perimeterPointIndentRange = new FloatRange(0, 0.2f) };
		rock.topConfiguration = jitter;
		rock.bottomConfiguration = jitter;
		rock.subdivisions = new List<RockSubdivisionConfiguration> { jitter };
		rock.crackWidth = new FloatRange(0.5f, 1f);
		rock.crackHeightPercentage = new FloatRange(0.3f, 0.6f);
		rock.crackDepth = new FloatRange(0.3f, 0.5f);
		rock.crackDensity = 1;
		rock.randomSeed = 7;

		rock.Refresh();
		Mesh mesh = filter.sharedMesh;
		Assert.Equal(3, mesh.subMeshCount);
		Assert.NotEmpty(mesh.triangles);
		Assert.Equal(4, rock.GetComponent<PolygonCollider2D>().points.Length);
		Vector3[] first = mesh.vertices;

		rock.Refresh();
		Assert.Equal(first, filter.sharedMesh.vertices);
		rock.randomSeed = 8;
		rock.Refresh();
		Assert.NotEqual(first, filter.sharedMesh.vertices);
	}

	[Fact]
	public void SubdivideMeshCutsAlongGrid()
	{
		// A 2x2 square off the grid, with z = 2y so cut points must take z from the edge they cut, also along equal-x edges.
		var vertices = new List<Vector3> { new Vector3(0.5f, 0.5f, 1f), new Vector3(2.5f, 0.5f, 1f), new Vector3(2.5f, 2.5f, 5f), new Vector3(0.5f, 2.5f, 5f) };
		var triangles = new List<int> { 0, 1, 2, 0, 2, 3 };

		MeshSubdivision.SubdivideMesh(vertices, triangles, 1f, 0.001f);

		Assert.Equal(4f, Area(vertices.ToArray(), triangles.ToArray()), 4);
		Assert.Contains(vertices, v => Vector3.Distance(v, new Vector3(2f, 2f, 4f)) < 1e-4f);
		for (int i = 0; i < triangles.Count; i += 3)
		{
			Vector3 a = vertices[triangles[i]], b = vertices[triangles[i + 1]], c = vertices[triangles[i + 2]];
			Assert.True((b.x - a.x) * (c.y - a.y) - (c.x - a.x) * (b.y - a.y) > -1e-6f);
			foreach (float line in new[] { 1f, 2f })
			{
				Assert.False(new[] { a.x, b.x, c.x }.Min() < line - 1e-4f && new[] { a.x, b.x, c.x }.Max() > line + 1e-4f);
				Assert.False(new[] { a.y, b.y, c.y }.Min() < line - 1e-4f && new[] { a.y, b.y, c.y }.Max() > line + 1e-4f);
			}
		}
		Assert.All(vertices, v => Assert.Equal(2f * v.y, v.z, 4));
	}

	[Fact]
	public void WaterMeshFillsOutlineAroundSkirt()
	{
		StandIn.Host.Reset();
		var water = new GameObject("Water");
		MeshFilter filter = water.AddComponent<MeshFilter>();
		var outline = new[] { new Vector2(0, 0), new Vector2(8, 0), new Vector2(8, 8), new Vector2(0, 8) };
		water.AddComponent<PolygonCollider2D>().points = outline;
		water.AddComponent<Water>();

		Mesh mesh = filter.sharedMesh;
		Assert.Equal(2, mesh.subMeshCount);
		Vector3[] vertices = mesh.vertices;
		// The foam strip comes second: two vertices per outline point and two closing the seam.
		int surfaceVertices = vertices.Length - (outline.Length + 1) * 2;
		int[] surface = mesh.triangles.Where((v, i) => mesh.triangles[i - i % 3] < surfaceVertices).ToArray();
		Assert.Equal(64f, Area(vertices, surface), 3);

		// The skirt ring, one unit inside, is kept as triangle edges: no triangle has corners on both sides.
		Assert.Contains(vertices, v => v == new Vector3(1, 1, 0));
		for (int i = 0; i < surface.Length; i += 3)
		{
			Vector3 a = vertices[surface[i]], b = vertices[surface[i + 1]], c = vertices[surface[i + 2]];
			Assert.True(Mathf.Abs((b.x - a.x) * (c.y - a.y) - (c.x - a.x) * (b.y - a.y)) * 0.5f <= 2f + 1e-4f);
			Assert.False(new[] { a, b, c }.Any(Inside) && new[] { a, b, c }.Any(Outside));
		}
		// Vertices inside the skirt measure their distance to the shore: 4 at the centre over maxEdgeDistance 4.
		Assert.True(mesh.colors.Take(surfaceVertices).Max(c => c.r) > 0.99f);
	}

	static bool Inside(Vector3 v) { return v.x > 1.0001f && v.x < 6.9999f && v.y > 1.0001f && v.y < 6.9999f; }
	static bool Outside(Vector3 v) { return v.x < 0.9999f || v.x > 7.0001f || v.y < 0.9999f || v.y > 7.0001f; }

	static void AssertFloorArea(LevelSector sector, float area)
	{
		Mesh m = Floor(sector).GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(area, Area(m.vertices, m.triangles), 3);
	}
}

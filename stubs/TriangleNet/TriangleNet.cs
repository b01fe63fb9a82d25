// Stands in for Triangle.NET (TriangleNet.Geometry/Meshing/Topology): the members Game/WaterMeshGenerator.cs calls.
// Each contour is a constraint ring; the area inside the outermost rings is triangulated, every ring's edges
// kept as triangle edges (a ring inside another is cut out of it as a hole and triangulated on its own).
// The constrained Delaunay triangulation itself is Clipper2's; triangles larger than QualityOptions.MaximumArea
// are then split by longest-edge bisection (Rivara), adding vertices inside. Triangles come out counter-clockwise.
using System;
using System.Collections.Generic;
using Clipper2Lib;
using TriangleNet.Geometry;
using TriangleNet.Meshing;
using TriangleNet.Topology;

namespace TriangleNet.Geometry
{
	public class Vertex
	{
		public double X { get; private set; }
		public double Y { get; private set; }
		/// <summary>Index in the mesh's Vertices, 0..n-1.</summary>
		public int ID { get; internal set; }

		public Vertex( double x, double y ) { X = x; Y = y; }
	}

	public class Contour
	{
		public List<Vertex> Points { get; private set; }

		public Contour( IEnumerable<Vertex> points ) { Points = new List<Vertex>( points ); }
	}

	public class Polygon
	{
		// Coordinates are snapped to 1/Scale for the integer triangulation.
		const double Scale = 10000.0;

		readonly List<Contour> _contours;

		public Polygon( int capacity ) { _contours = new List<Contour>(); }

		public void Add( Contour contour ) { _contours.Add( contour ); }

		public IMesh Triangulate( ConstraintOptions options, QualityOptions quality )
		{
			Mesh mesh = new Mesh();
			Dictionary<Point64, int> ids = new Dictionary<Point64, int>();
			List<Path64> rings = new List<Path64>();
			foreach( Contour contour in _contours )
			{
				Path64 ring = new Path64();
				foreach( Vertex v in contour.Points )
				{
					Point64 p = new Point64( Math.Round( v.X * Scale ), Math.Round( v.Y * Scale ) );
					if( ring.Count > 0 && ring[ring.Count - 1] == p ) continue;
					ring.Add( p );
					if( !ids.ContainsKey( p ) ) ids.Add( p, mesh.AddVertex( v.X, v.Y ) );
				}
				if( ring.Count > 1 && ring[0] == ring[ring.Count - 1] ) ring.RemoveAt( ring.Count - 1 );
				if( ring.Count >= 3 ) rings.Add( ring );
			}

			for( int i = 0; i < rings.Count; i++ )
			{
				// The region of ring i is the ring less the rings directly inside it.
				Paths64 region = new Paths64 { Oriented( rings[i], true ) };
				for( int j = 0; j < rings.Count; j++ )
				{
					if( j != i && Parent( rings, j ) == i ) region.Add( Oriented( rings[j], false ) );
				}

				Paths64 triangles;
				if( Clipper.Triangulate( region, out triangles, true ) != TriangulateResult.success ) continue;
				foreach( Path64 t in triangles )
				{
					int[] v = new int[3];
					for( int k = 0; k < 3; k++ )
					{
						if( !ids.TryGetValue( t[k], out v[k] ) ) ids.Add( t[k], v[k] = mesh.AddVertex( t[k].X / Scale, t[k].Y / Scale ) );
					}
					if( Clipper.Area( t ) < 0 ) mesh.AddTriangle( v[0], v[2], v[1] );
					else mesh.AddTriangle( v[0], v[1], v[2] );
				}
			}

			if( quality != null && quality.MaximumArea > 0 ) mesh.Refine( quality.MaximumArea );
			return mesh;
		}

		static Path64 Oriented( Path64 ring, bool positive )
		{
			if( Clipper.IsPositive( ring ) == positive ) return ring;
			Path64 reversed = new Path64( ring );
			reversed.Reverse();
			return reversed;
		}

		/// <summary>The smallest ring that holds ring index, or -1.</summary>
		static int Parent( List<Path64> rings, int index )
		{
			int parent = -1;
			double parentArea = double.MaxValue;
			for( int i = 0; i < rings.Count; i++ )
			{
				double area = Math.Abs( Clipper.Area( rings[i] ) );
				if( i == index || area >= parentArea || area <= Math.Abs( Clipper.Area( rings[index] ) ) ) continue;
				foreach( Point64 p in rings[index] )
				{
					PointInPolygonResult result = Clipper.PointInPolygon( p, rings[i] );
					if( result == PointInPolygonResult.IsOn ) continue;
					if( result == PointInPolygonResult.IsInside )
					{
						parent = i;
						parentArea = area;
					}
					break;
				}
			}
			return parent;
		}
	}
}

namespace TriangleNet.Meshing
{
	public class ConstraintOptions
	{
		/// <summary>Accepted for the caller; the triangulation is constrained Delaunay either way.</summary>
		public bool ConformingDelaunay { get; set; }
	}

	public class QualityOptions
	{
		/// <summary>Largest triangle area kept; 0 means no limit.</summary>
		public double MaximumArea { get; set; }
	}

	public interface IMesh
	{
		ICollection<Vertex> Vertices { get; }
		ICollection<Triangle> Triangles { get; }
	}
}

namespace TriangleNet.Topology
{
	public class Triangle
	{
		internal readonly int[] vertices;

		internal Triangle( int v0, int v1, int v2 ) { vertices = new int[] { v0, v1, v2 }; }

		public int GetVertexID( int index ) { return vertices[index]; }
	}
}

namespace TriangleNet
{
	public class Mesh : IMesh
	{
		readonly List<Vertex> _vertices = new List<Vertex>();
		readonly List<Triangle> _triangles = new List<Triangle>();
		// Triangles on each edge, keyed by the edge's two vertex ids (lower first).
		readonly Dictionary<long, List<Triangle>> _edgeTriangles = new Dictionary<long, List<Triangle>>();

		public ICollection<Vertex> Vertices { get { return _vertices; } }
		public ICollection<Triangle> Triangles { get { return _triangles; } }

		internal int AddVertex( double x, double y )
		{
			_vertices.Add( new Vertex( x, y ) { ID = _vertices.Count } );
			return _vertices.Count - 1;
		}

		internal void AddTriangle( int v0, int v1, int v2 )
		{
			Triangle t = new Triangle( v0, v1, v2 );
			_triangles.Add( t );
			SetEdges( t, true );
		}

		/// <summary>Bisects triangles until none is larger than maximumArea; the mesh stays conforming.</summary>
		internal void Refine( double maximumArea )
		{
			for( int i = 0; i < _triangles.Count; i++ )
			{
				Triangle t = _triangles[i];
				while( Area( t ) > maximumArea ) BisectLongestEdgePath( t );
			}
		}

		// Walks to the neighbour across the longest edge while that neighbour's longest edge is longer, then
		// splits the last edge (longest for both triangles, or on the border).
		void BisectLongestEdgePath( Triangle t )
		{
			while( true )
			{
				int k = LongestEdge( t );
				int a = t.vertices[k], b = t.vertices[( k + 1 ) % 3];
				Triangle neighbour = null;
				foreach( Triangle n in _edgeTriangles[EdgeKey( a, b )] ) if( n != t ) neighbour = n;
				if( neighbour == null || EdgeLengthSqr( neighbour, LongestEdge( neighbour ) ) <= EdgeLengthSqr( t, k ) * ( 1.0 + 1e-9 ) )
				{
					Bisect( a, b );
					return;
				}
				t = neighbour;
			}
		}

		void Bisect( int a, int b )
		{
			int m = AddVertex( ( _vertices[a].X + _vertices[b].X ) * 0.5, ( _vertices[a].Y + _vertices[b].Y ) * 0.5 );
			foreach( Triangle t in _edgeTriangles[EdgeKey( a, b )].ToArray() )
			{
				int k = 0;
				while( EdgeKey( t.vertices[k], t.vertices[( k + 1 ) % 3] ) != EdgeKey( a, b ) ) k++;
				int u = t.vertices[k], v = t.vertices[( k + 1 ) % 3], w = t.vertices[( k + 2 ) % 3];
				SetEdges( t, false );
				t.vertices[0] = u;
				t.vertices[1] = m;
				t.vertices[2] = w;
				SetEdges( t, true );
				AddTriangle( m, v, w );
			}
		}

		void SetEdges( Triangle t, bool add )
		{
			for( int k = 0; k < 3; k++ )
			{
				long key = EdgeKey( t.vertices[k], t.vertices[( k + 1 ) % 3] );
				List<Triangle> list;
				if( !_edgeTriangles.TryGetValue( key, out list ) ) _edgeTriangles.Add( key, list = new List<Triangle>( 2 ) );
				if( add ) list.Add( t );
				else list.Remove( t );
			}
		}

		int LongestEdge( Triangle t )
		{
			int longest = 0;
			for( int k = 1; k < 3; k++ ) if( EdgeLengthSqr( t, k ) > EdgeLengthSqr( t, longest ) ) longest = k;
			return longest;
		}

		double EdgeLengthSqr( Triangle t, int k )
		{
			Vertex a = _vertices[t.vertices[k]], b = _vertices[t.vertices[( k + 1 ) % 3]];
			return ( b.X - a.X ) * ( b.X - a.X ) + ( b.Y - a.Y ) * ( b.Y - a.Y );
		}

		double Area( Triangle t )
		{
			Vertex a = _vertices[t.vertices[0]], b = _vertices[t.vertices[1]], c = _vertices[t.vertices[2]];
			return Math.Abs( ( b.X - a.X ) * ( c.Y - a.Y ) - ( c.X - a.X ) * ( b.Y - a.Y ) ) * 0.5;
		}

		static long EdgeKey( int a, int b ) { return a < b ? ( ( long )a << 32 ) | ( uint )b : ( ( long )b << 32 ) | ( uint )a; }
	}
}

// Stands in for ClipperLib (Angus Johnson's Clipper 6, C#): the members the level tools and Rock call,
// handing the clipping to the NuGet package Clipper2. Fill rule is always even-odd, as Clipper 6's default.
using System.Collections.Generic;
using Clipper2Lib;

namespace ClipperLib
{
	public enum ClipType { ctIntersection, ctUnion, ctDifference }
	public enum PolyType { ptSubject, ptClip }

	public struct IntPoint
	{
		public long X;
		public long Y;

		public IntPoint( long X, long Y ) { this.X = X; this.Y = Y; }

		public static bool operator ==( IntPoint a, IntPoint b ) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator !=( IntPoint a, IntPoint b ) { return a.X != b.X || a.Y != b.Y; }
		public override bool Equals( object obj ) { return obj is IntPoint && this == ( IntPoint )obj; }
		public override int GetHashCode() { return X.GetHashCode() ^ ( Y.GetHashCode() * 31 ); }
	}

	public class PolyNode
	{
		internal List<IntPoint> m_polygon = new List<IntPoint>();
		internal List<PolyNode> m_Childs = new List<PolyNode>();

		/// <summary>The node's own point list (the same live list as m_polygon).</summary>
		public List<IntPoint> Contour { get { return m_polygon; } }
		public List<PolyNode> Childs { get { return m_Childs; } }
		public int ChildCount { get { return m_Childs.Count; } }
	}

	/// <summary>Root of a result: its children are the outer contours, their children the holes, and so on.</summary>
	public class PolyTree : PolyNode
	{
	}

	public class Clipper
	{
		readonly Paths64 _subjects = new Paths64();
		readonly Paths64 _clips = new Paths64();

		public Clipper( int InitOptions = 0 ) {}

		/// <summary>Outer contours come out clockwise (negative area, y up) and holes counter-clockwise.</summary>
		public bool ReverseSolution { get; set; }
		/// <summary>Clipper2 already splits polygons that touch at a vertex, so its output is strictly simple either way.</summary>
		public bool StrictlySimple { get; set; }
		public bool PreserveCollinear { get; set; }

		public bool AddPath( List<IntPoint> pg, PolyType polyType, bool Closed )
		{
			if( pg.Count < ( Closed ? 3 : 2 ) ) return false;
			Path64 path = new Path64( pg.Count );
			for( int i = 0; i < pg.Count; i++ ) path.Add( new Point64( pg[i].X, pg[i].Y ) );
			( polyType == PolyType.ptSubject ? _subjects : _clips ).Add( path );
			return true;
		}

		public bool AddPaths( List<List<IntPoint>> ppg, PolyType polyType, bool closed )
		{
			bool result = false;
			for( int i = 0; i < ppg.Count; i++ ) if( AddPath( ppg[i], polyType, closed ) ) result = true;
			return result;
		}

		public void Clear()
		{
			_subjects.Clear();
			_clips.Clear();
		}

		public bool Execute( ClipType clipType, List<List<IntPoint>> solution )
		{
			solution.Clear();
			Paths64 result = new Paths64();
			if( !CreateClipper().Execute( ToClip2( clipType ), FillRule.EvenOdd, result ) ) return false;
			for( int i = 0; i < result.Count; i++ ) solution.Add( ToIntPoints( result[i] ) );
			return true;
		}

		/// <summary>Fills the tree with new nodes each time, so nodes kept from an earlier Execute stay as they were.</summary>
		public bool Execute( ClipType clipType, PolyTree polytree )
		{
			polytree.m_polygon = new List<IntPoint>();
			polytree.m_Childs = new List<PolyNode>();
			PolyTree64 result = new PolyTree64();
			if( !CreateClipper().Execute( ToClip2( clipType ), FillRule.EvenOdd, result ) ) return false;
			AddChildren( result, polytree );
			return true;
		}

		Clipper64 CreateClipper()
		{
			Clipper64 clipper = new Clipper64();
			clipper.PreserveCollinear = PreserveCollinear;
			clipper.ReverseSolution = ReverseSolution;
			clipper.AddSubject( _subjects );
			clipper.AddClip( _clips );
			return clipper;
		}

		static void AddChildren( PolyPath64 source, PolyNode target )
		{
			for( int i = 0; i < source.Count; i++ )
			{
				PolyNode node = new PolyNode();
				node.m_polygon = ToIntPoints( source[i].Polygon );
				target.m_Childs.Add( node );
				AddChildren( source[i], node );
			}
		}

		static List<IntPoint> ToIntPoints( Path64 path )
		{
			List<IntPoint> points = new List<IntPoint>( path.Count );
			for( int i = 0; i < path.Count; i++ ) points.Add( new IntPoint( path[i].X, path[i].Y ) );
			return points;
		}

		static Clipper2Lib.ClipType ToClip2( ClipType clipType )
		{
			switch( clipType )
			{
				case ClipType.ctIntersection: return Clipper2Lib.ClipType.Intersection;
				case ClipType.ctUnion: return Clipper2Lib.ClipType.Union;
				default: return Clipper2Lib.ClipType.Difference;
			}
		}
	}
}

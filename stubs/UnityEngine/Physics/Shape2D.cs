// Stand-in engine: the plane geometry behind the 2D physics stand-in (UnityEngine.Physics2D and the
// Collider2D family): a collider's world shape, overlap, distance, ray and circle casts. No dynamics.
using System;
using UnityEngine;

namespace StandIn
{
	/// <summary>A collider's shape in world space: a circle, a closed polygon (any simple polygon) or an open chain of edges.</summary>
	internal sealed class Shape2D
	{
		public enum Kind { Circle, Polygon, Chain }
		public Kind kind;
		public Vector2 center;
		public float radius;
		public Vector2[] points;
		public Vector2 min, max;

		public static Shape2D Circle (Vector2 center, float radius)
		{
			return new Shape2D { kind = Kind.Circle, center = center, radius = radius,
				min = center - new Vector2 (radius, radius), max = center + new Vector2 (radius, radius) };
		}

		public static Shape2D Points (Kind kind, Vector2[] points)
		{
			var s = new Shape2D { kind = kind, points = points };
			if (points.Length > 0) {
				s.min = s.max = points[0];
				foreach (var p in points) { s.min = Vector2.Min (s.min, p); s.max = Vector2.Max (s.max, p); }
			}
			return s;
		}

		/// <summary>A box of the given size centred on center, turned by angle degrees.</summary>
		public static Shape2D Box (Vector2 center, Vector2 size, float angle)
		{
			Vector2 h = size * 0.5f;
			var q = Quaternion.Euler (0f, 0f, angle);
			var p = new Vector2[4];
			p[0] = center + (Vector2)(q * new Vector3 (-h.x, -h.y));
			p[1] = center + (Vector2)(q * new Vector3 (h.x, -h.y));
			p[2] = center + (Vector2)(q * new Vector3 (h.x, h.y));
			p[3] = center + (Vector2)(q * new Vector3 (-h.x, h.y));
			return Points (Kind.Polygon, p);
		}

		bool hasArea { get { return kind != Kind.Chain; } }
		bool empty { get { return kind == Kind.Circle ? false : kind == Kind.Polygon ? points.Length < 3 : points.Length < 2; } }
		int segmentCount { get { return kind == Kind.Polygon ? points.Length : Math.Max (points.Length - 1, 0); } }
		void Segment (int i, out Vector2 a, out Vector2 b) { a = points[i]; b = points[(i + 1) % points.Length]; }

		public bool AabbOverlaps (Shape2D o)
		{
			return min.x <= o.max.x && max.x >= o.min.x && min.y <= o.max.y && max.y >= o.min.y;
		}

		#region primitives
		static float Cross (Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }

		static Vector2 ClosestOnSegment (Vector2 p, Vector2 a, Vector2 b)
		{
			Vector2 d = b - a;
			float l = d.sqrMagnitude;
			if (l == 0f) return a;
			return a + d * Mathf.Clamp01 (Vector2.Dot (p - a, d) / l);
		}

		static bool SegmentsIntersect (Vector2 a, Vector2 b, Vector2 c, Vector2 d)
		{
			float d1 = Cross (b - a, c - a), d2 = Cross (b - a, d - a), d3 = Cross (d - c, a - c), d4 = Cross (d - c, b - c);
			if (((d1 > 0f && d2 < 0f) || (d1 < 0f && d2 > 0f)) && ((d3 > 0f && d4 < 0f) || (d3 < 0f && d4 > 0f)))
				return true;
			const float e = 1e-7f;
			return (Math.Abs (d1) <= e && OnSegment (c, a, b)) || (Math.Abs (d2) <= e && OnSegment (d, a, b))
				|| (Math.Abs (d3) <= e && OnSegment (a, c, d)) || (Math.Abs (d4) <= e && OnSegment (b, c, d));
		}

		static bool OnSegment (Vector2 p, Vector2 a, Vector2 b)
		{
			return p.x >= Math.Min (a.x, b.x) - 1e-6f && p.x <= Math.Max (a.x, b.x) + 1e-6f && p.y >= Math.Min (a.y, b.y) - 1e-6f && p.y <= Math.Max (a.y, b.y) + 1e-6f;
		}

		static float SegmentDistance (Vector2 a, Vector2 b, Vector2 c, Vector2 d)
		{
			if (SegmentsIntersect (a, b, c, d)) return 0f;
			return Mathf.Sqrt (Math.Min (Math.Min ((ClosestOnSegment (a, c, d) - a).sqrMagnitude, (ClosestOnSegment (b, c, d) - b).sqrMagnitude),
				Math.Min ((ClosestOnSegment (c, a, b) - c).sqrMagnitude, (ClosestOnSegment (d, a, b) - d).sqrMagnitude)));
		}

		/// <summary>Distance along the unit direction dir from o to the circle, or -1 when missed; 0 when o is inside.</summary>
		static float RayCircle (Vector2 o, Vector2 dir, Vector2 c, float r)
		{
			Vector2 f = o - c;
			float b = Vector2.Dot (f, dir), cc = f.sqrMagnitude - r * r;
			if (cc <= 0f) return 0f;
			float disc = b * b - cc;
			if (disc < 0f || b > 0f) return -1f;
			return -b - Mathf.Sqrt (disc);
		}

		static float RaySegment (Vector2 o, Vector2 dir, Vector2 a, Vector2 b)
		{
			Vector2 e = b - a;
			float den = Cross (dir, e);
			if (Math.Abs (den) < 1e-12f) return -1f;
			float t = Cross (a - o, e) / den, u = Cross (a - o, dir) / den;
			return t >= 0f && u >= 0f && u <= 1f ? t : -1f;
		}

		/// <summary>Distance along dir at which a circle of radius r starting at o first touches segment ab, or -1.</summary>
		static float RayCapsule (Vector2 o, Vector2 dir, float r, Vector2 a, Vector2 b)
		{
			float best = -1f;
			Vector2 e = b - a;
			float len = e.magnitude;
			if (len > 0f) {
				Vector2 n = new Vector2 (-e.y, e.x) / len;
				float nd = Vector2.Dot (n, dir);
				if (Math.Abs (nd) > 1e-12f)
					for (int side = -1; side <= 1; side += 2) {
						// only the face on the origin's side, approached from outside
						if (side * Vector2.Dot (n, o - a) < r - Skin || side * nd >= 0f) continue;
						float t = (side * r - Vector2.Dot (n, o - a)) / nd;
						if (t < 0f) continue;
						float u = Vector2.Dot (o + dir * t - a, e) / (len * len);
						if (u >= 0f && u <= 1f && (best < 0f || t < best)) best = t;
					}
			}
			foreach (var p in new[] { a, b }) {
				float t = RayCircle (o, dir, p, r);
				if (t >= 0f && (best < 0f || t < best)) best = t;
			}
			return best;
		}
		#endregion

		#region queries
		/// <summary>The point lies inside (or on the edge of) a circle or polygon; chains hold no points.</summary>
		public bool Contains (Vector2 p)
		{
			if (kind == Kind.Circle) return (p - center).sqrMagnitude <= radius * radius;
			if (kind == Kind.Chain || empty) return false;
			bool inside = false;
			for (int i = 0, j = points.Length - 1; i < points.Length; j = i++) {
				Vector2 a = points[i], b = points[j];
				if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
					inside = !inside;
			}
			if (inside) return true;
			for (int i = 0; i < points.Length; i++) {
				Vector2 a, b;
				Segment (i, out a, out b);
				if ((ClosestOnSegment (p, a, b) - p).sqrMagnitude < 1e-12f) return true;
			}
			return false;
		}

		/// <summary>Distance from p to the shape's outline, and the nearest outline point.</summary>
		float OutlineDistance (Vector2 p, out Vector2 nearest)
		{
			if (kind == Kind.Circle) {
				Vector2 d = p - center;
				float m = d.magnitude;
				nearest = center + (m > 0f ? d / m : Vector2.right) * radius;
				return Math.Abs (m - radius);
			}
			float best = float.PositiveInfinity;
			nearest = p;
			for (int i = 0; i < segmentCount; i++) {
				Vector2 a, b;
				Segment (i, out a, out b);
				Vector2 c = ClosestOnSegment (p, a, b);
				float dd = (c - p).sqrMagnitude;
				if (dd < best) { best = dd; nearest = c; }
			}
			return Mathf.Sqrt (best);
		}

		/// <summary>Signed distance from p to the shape: negative inside a circle or polygon.</summary>
		float PointDistance (Vector2 p)
		{
			Vector2 n;
			float d = OutlineDistance (p, out n);
			return Contains (p) ? -d : d;
		}

		public bool Overlaps (Shape2D o)
		{
			if (empty || o.empty || !AabbOverlaps (o)) return false;
			if (kind == Kind.Circle) return o.PointDistance (center) <= radius;
			if (o.kind == Kind.Circle) return PointDistance (o.center) <= o.radius;
			for (int i = 0; i < segmentCount; i++)
				for (int j = 0; j < o.segmentCount; j++) {
					Vector2 a, b, c, d;
					Segment (i, out a, out b);
					o.Segment (j, out c, out d);
					if (SegmentsIntersect (a, b, c, d)) return true;
				}
			return o.Contains (points[0]) || Contains (o.points[0]);
		}

		/// <summary>Distance between the shapes: the gap when apart, minus the depth to push them apart when overlapping.</summary>
		public float Distance (Shape2D o)
		{
			if (kind == Kind.Circle && o.kind == Kind.Circle) return (center - o.center).magnitude - radius - o.radius;
			if (kind == Kind.Circle) return o.PointDistance (center) - radius;
			if (o.kind == Kind.Circle) return PointDistance (o.center) - o.radius;
			if (Overlaps (o))
				return hasArea && o.hasArea ? -Penetration (o) : 0f;
			float best = float.PositiveInfinity;
			for (int i = 0; i < segmentCount; i++)
				for (int j = 0; j < o.segmentCount; j++) {
					Vector2 a, b, c, d;
					Segment (i, out a, out b);
					o.Segment (j, out c, out d);
					best = Math.Min (best, SegmentDistance (a, b, c, d));
				}
			return best;
		}

		/// <summary>Smallest overlap of the two polygons' projections over their edge normals (exact for convex ones).</summary>
		float Penetration (Shape2D o)
		{
			float best = float.PositiveInfinity;
			foreach (var s in new[] { this, o })
				for (int i = 0; i < s.points.Length; i++) {
					Vector2 a, b;
					s.Segment (i, out a, out b);
					Vector2 n = new Vector2 (-(b - a).y, (b - a).x).normalized;
					if (n.sqrMagnitude == 0f) continue;
					float min0, max0, min1, max1;
					Project (n, out min0, out max0);
					o.Project (n, out min1, out max1);
					best = Math.Min (best, Math.Min (max0 - min1, max1 - min0));
				}
			return float.IsPositiveInfinity (best) ? 0f : Math.Max (best, 0f);
		}

		void Project (Vector2 n, out float lo, out float hi)
		{
			lo = float.PositiveInfinity; hi = float.NegativeInfinity;
			foreach (var p in points) { float d = Vector2.Dot (n, p); lo = Math.Min (lo, d); hi = Math.Max (hi, d); }
		}

		/// <summary>How close counts as touching rather than overlapping, for casts.</summary>
		const float Skin = 1e-4f;

		/// <summary>Casts a circle of the given radius (0 for a ray) from origin along the unit direction dir.
		/// A cast starting in the shape hits at distance 0 with the normal opposite dir; one starting just touching
		/// it hits at 0 with the surface normal when heading in, and leaves it freely when heading out.</summary>
		public bool Cast (Vector2 origin, float castRadius, Vector2 dir, float maxDistance, out float distance, out Vector2 point, out Vector2 normal)
		{
			distance = 0f; point = origin; normal = -dir;
			if (empty) return false;
			Vector2 nearest;
			float outline = OutlineDistance (origin, out nearest);
			bool inside = Contains (origin);
			float gap = (inside ? -outline : outline) - castRadius, minT = 0f;
			if (gap < -Skin) {
				if (!inside) point = nearest;
				return true;
			}
			if (gap <= Skin) {
				Vector2 n = origin - nearest;
				n = n.sqrMagnitude > Skin * Skin ? (inside ? -n : n).normalized : OutwardNormal (nearest, dir);
				if (Vector2.Dot (n, dir) < 0f) {
					point = nearest; normal = n;
					return true;
				}
				minT = 2f * Skin;
			}
			float best = -1f;
			if (kind == Kind.Circle) {
				best = RayCircle (origin, dir, center, radius + castRadius);
				if (best < minT) best = -1f;
			} else
				for (int i = 0; i < segmentCount; i++) {
					Vector2 a, b;
					Segment (i, out a, out b);
					float t = castRadius > 0f ? RayCapsule (origin, dir, castRadius, a, b) : RaySegment (origin, dir, a, b);
					if (t >= minT && (best < 0f || t < best)) best = t;
				}
			if (best < 0f || best > maxDistance) return false;
			distance = best;
			Vector2 centroid = origin + dir * best;
			if (kind == Kind.Circle) {
				normal = (centroid - center).normalized;
				point = center + normal * radius;
			} else if (castRadius > 0f) {
				OutlineDistance (centroid, out point);
				normal = (centroid - point).normalized;
			} else {
				point = centroid;
				normal = EdgeNormal (point, dir);
			}
			if (normal.sqrMagnitude == 0f) normal = -dir;
			return true;
		}

		/// <summary>The outward normal at a point on the outline (for a chain: the side facing against dir).</summary>
		Vector2 OutwardNormal (Vector2 p, Vector2 dir)
		{
			if (kind == Kind.Circle) return (p - center).normalized;
			Vector2 n = EdgeNormal (p, dir);
			return kind == Kind.Polygon && Contains (p + n * 1e-3f) ? -n : n;
		}

		/// <summary>The normal of the edge through p facing against dir.</summary>
		Vector2 EdgeNormal (Vector2 p, Vector2 dir)
		{
			if (kind == Kind.Circle) return (p - center).normalized;
			float best = float.PositiveInfinity;
			Vector2 n = -dir;
			for (int i = 0; i < segmentCount; i++) {
				Vector2 a, b;
				Segment (i, out a, out b);
				float d = (ClosestOnSegment (p, a, b) - p).sqrMagnitude;
				if (d < best) { best = d; n = new Vector2 (-(b - a).y, (b - a).x).normalized; }
			}
			return Vector2.Dot (n, dir) > 0f ? -n : n;
		}
		#endregion
	}
}

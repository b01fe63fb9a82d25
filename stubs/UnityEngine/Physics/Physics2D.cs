// Stand-in for UnityEngine.Physics2D (the engine's 2D physics queries), computed geometrically against the
// enabled colliders of active GameObjects, and the trigger callbacks raised each frame (StandIn.World2D).
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
	public class Physics2D
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		static Physics2D () { World2D.Touch (); }

		/// <summary>Transforms are always read as they stand here, so this only keeps the value.</summary>
		public static bool autoSyncTransforms { get; set; } = true;
		public static bool queriesHitTriggers { get; set; } = true;

		internal static void ResetSettings () { autoSyncTransforms = true; queriesHitTriggers = true; }

		static IEnumerable<KeyValuePair<Collider2D, Shape2D>> Candidates (int layerMask, Shape2D area)
		{
			foreach (var c in World2D.Live ()) {
				if ((layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && !queriesHitTriggers)) continue;
				var s = c.WorldShape ();
				if ((area == null || s.AabbOverlaps (area)) && World2D.Simulated (c))
					yield return new KeyValuePair<Collider2D, Shape2D> (c, s);
			}
		}

		static int Fill (Shape2D area, Collider2D[] results, int layerMask)
		{
			int n = 0;
			foreach (var c in Candidates (layerMask, area)) {
				if (n >= results.Length) break;
				if (c.Value.Overlaps (area)) results[n++] = c.Key;
			}
			return n;
		}

		public static Collider2D OverlapPoint (Vector2 point, int layerMask = DefaultRaycastLayers)
		{
			foreach (var c in Candidates (layerMask, null))
				if (c.Value.Contains (point)) return c.Key;
			return null;
		}

		public static Collider2D OverlapCircle (Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
		{
			var r = new Collider2D[1];
			return Fill (Shape2D.Circle (point, radius), r, layerMask) > 0 ? r[0] : null;
		}

		public static int OverlapCircleNonAlloc (Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
		{
			return Fill (Shape2D.Circle (point, radius), results, layerMask);
		}

		/// <summary>Colliders overlapping a box of the given size centred on point and turned by angle degrees.</summary>
		public static int OverlapBoxNonAlloc (Vector2 point, Vector2 size, float angle, Collider2D[] results, int layerMask = DefaultRaycastLayers)
		{
			return Fill (Shape2D.Box (point, size, angle), results, layerMask);
		}

		/// <summary>Colliders overlapping the axis-aligned rectangle with corners pointA and pointB.</summary>
		public static Collider2D[] OverlapAreaAll (Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers)
		{
			var area = Shape2D.Box ((pointA + pointB) * 0.5f, new Vector2 (Math.Abs (pointA.x - pointB.x), Math.Abs (pointA.y - pointB.y)), 0f);
			var r = new List<Collider2D> ();
			foreach (var c in Candidates (layerMask, area))
				if (c.Value.Overlaps (area)) r.Add (c.Key);
			return r.ToArray ();
		}

		public static int RaycastNonAlloc (Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast (origin, 0f, direction, results, distance, layerMask);
		}

		public static int CircleCastNonAlloc (Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast (origin, radius, direction, results, distance, layerMask);
		}

		/// <summary>Hits sorted by distance, as many as results holds.</summary>
		static int Cast (Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
		{
			Vector2 dir = direction.normalized;
			var hits = new List<RaycastHit2D> ();
			foreach (var c in Candidates (layerMask, null)) {
				float d;
				Vector2 p, n;
				if (c.Value.Cast (origin, radius, dir, distance, out d, out p, out n))
					hits.Add (new RaycastHit2D { m_Collider = c.Key, m_Distance = d, m_Point = p, m_Normal = n });
			}
			var sorted = new List<RaycastHit2D> ();
			foreach (var h in hits) {
				int i = sorted.Count;
				while (i > 0 && sorted[i - 1].distance > h.distance) i--;
				sorted.Insert (i, h);
			}
			int count = Math.Min (sorted.Count, results.Length);
			for (int i = 0; i < count; i++) results[i] = sorted[i];
			return count;
		}
	}
}

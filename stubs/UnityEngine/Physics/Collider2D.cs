// Stand-in for the engine's 2D physics components: UnityEngine.Collider2D, CircleCollider2D, BoxCollider2D,
// PolygonCollider2D, EdgeCollider2D, Rigidbody2D (no dynamics), RaycastHit2D and ColliderDistance2D.
// A collider's world shape takes its Transform's position (x, y), rotation about z and lossyScale.
using System;
using StandIn;

namespace UnityEngine
{
	public class Collider2D : Behaviour
	{
		bool m_IsTrigger;
		Vector2 m_Offset;

		internal Collider2D () { World2D.Register (this); }

		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
		public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }

		/// <summary>The Rigidbody2D on this collider's GameObject or the nearest parent holding one.</summary>
		public Rigidbody2D attachedRigidbody
		{
			get
			{
				for (var t = transform; t != null; t = t.parent) {
					var rb = t.gameObject.GetComponent<Rigidbody2D> ();
					if (rb != null) return rb;
				}
				return null;
			}
		}

		/// <summary>World-space axis-aligned bounds of the shape (z at the Transform's z).</summary>
		public Bounds bounds
		{
			get
			{
				var s = WorldShape ();
				float z = transform.position.z;
				var b = new Bounds ();
				b.SetMinMax (new Vector3 (s.min.x, s.min.y, z), new Vector3 (s.max.x, s.max.y, z));
				return b;
			}
		}

		/// <summary>Distance between the two shapes: negative when they overlap (by the depth to part them).</summary>
		public ColliderDistance2D Distance (Collider2D collider)
		{
			if (this == null || collider == null || collider == this)
				return new ColliderDistance2D ();
			var a = WorldShape ();
			var b = collider.WorldShape ();
			if (a == null || b == null)
				return new ColliderDistance2D ();
			return new ColliderDistance2D { m_IsValid = true, m_Distance = a.Distance (b) };
		}

		/// <summary>A local point of this collider (offset included) in world space.</summary>
		internal Vector2 ToWorld (Vector2 local)
		{
			var t = transform;
			Vector3 s = t.lossyScale;
			var v = Quaternion.Euler (0f, 0f, t.eulerAngles.z) * new Vector3 ((local.x + m_Offset.x) * s.x, (local.y + m_Offset.y) * s.y, 0f);
			Vector3 p = t.position;
			return new Vector2 (p.x + v.x, p.y + v.y);
		}

		internal Vector2[] ToWorld (Vector2[] local)
		{
			var r = new Vector2[local.Length];
			for (int i = 0; i < r.Length; i++) r[i] = ToWorld (local[i]);
			return r;
		}

		internal virtual Shape2D WorldShape () { return Shape2D.Points (Shape2D.Kind.Chain, new Vector2[0]); }
	}

	public sealed class CircleCollider2D : Collider2D
	{
		float m_Radius = 0.5f;
		public float radius { get { return m_Radius; } set { m_Radius = value; } }

		internal override Shape2D WorldShape ()
		{
			Vector3 s = transform.lossyScale;
			return Shape2D.Circle (ToWorld (Vector2.zero), m_Radius * Math.Max (Math.Abs (s.x), Math.Abs (s.y)));
		}
	}

	public sealed class BoxCollider2D : Collider2D
	{
		Vector2 m_Size = Vector2.one;
		public Vector2 size { get { return m_Size; } set { m_Size = value; } }

		internal override Shape2D WorldShape ()
		{
			Vector2 h = m_Size * 0.5f;
			return Shape2D.Points (Shape2D.Kind.Polygon, ToWorld (new[] { new Vector2 (-h.x, -h.y), new Vector2 (h.x, -h.y), new Vector2 (h.x, h.y), new Vector2 (-h.x, h.y) }));
		}
	}

	public sealed class PolygonCollider2D : Collider2D
	{
		Vector2[] m_Points = new Vector2[0];
		/// <summary>The outline, in local space (a copy either way).</summary>
		public Vector2[] points { get { return (Vector2[])m_Points.Clone (); } set { m_Points = value == null ? new Vector2[0] : (Vector2[])value.Clone (); } }

		internal override Shape2D WorldShape () { return Shape2D.Points (Shape2D.Kind.Polygon, ToWorld (m_Points)); }
	}

	public sealed class EdgeCollider2D : Collider2D
	{
		Vector2[] m_Points = { new Vector2 (-0.5f, 0f), new Vector2 (0.5f, 0f) };
		/// <summary>The open chain of edges, in local space (a copy either way).</summary>
		public Vector2[] points { get { return (Vector2[])m_Points.Clone (); } set { m_Points = value == null ? new Vector2[0] : (Vector2[])value.Clone (); } }

		internal override Shape2D WorldShape () { return Shape2D.Points (Shape2D.Kind.Chain, ToWorld (m_Points)); }
	}

	/// <summary>Marks its colliders as a body: needed for trigger callbacks. Not simulated: nothing moves it.</summary>
	public sealed class Rigidbody2D : Component
	{
		bool m_IsKinematic, m_Simulated = true;
		public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
		/// <summary>False takes its colliders out of queries and trigger callbacks.</summary>
		public bool simulated { get { return m_Simulated; } set { m_Simulated = value; } }
	}

	public struct RaycastHit2D
	{
		internal Collider2D m_Collider;
		internal Vector2 m_Point, m_Normal;
		internal float m_Distance;

		public Collider2D collider { get { return m_Collider; } }
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
		public Vector2 point { get { return m_Point; } }
		public Vector2 normal { get { return m_Normal; } }
		public float distance { get { return m_Distance; } }
		public static implicit operator bool (RaycastHit2D hit) { return hit.m_Collider != null; }
	}

	public struct ColliderDistance2D
	{
		internal bool m_IsValid;
		internal float m_Distance;
		public bool isValid { get { return m_IsValid; } }
		public float distance { get { return m_Distance; } }
	}
}

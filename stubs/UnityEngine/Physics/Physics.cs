// Stand-in for the engine's 3D physics, as far as src uses it (touch picking): UnityEngine.Physics.Raycast,
// Collider, SphereCollider, MeshCollider (the GameObject's MeshFilter mesh), RaycastHit, Rigidbody (no
// dynamics), ForceMode and LayerMask. Raycasts are geometric and, as the engine's, miss a collider they start in.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		int m_Mask;
		public int value { get { return m_Mask; } set { m_Mask = value; } }
		public static implicit operator int (LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask (int intVal) { return new LayerMask { m_Mask = intVal }; }
	}

	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public struct RaycastHit
	{
		internal Collider m_Collider;
		internal Vector3 m_Point, m_Normal;
		internal float m_Distance;

		public Collider collider { get { return m_Collider; } }
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
		public Vector3 point { get { return m_Point; } }
		public Vector3 normal { get { return m_Normal; } }
		public float distance { get { return m_Distance; } }
	}

	public class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		static readonly List<Collider> s_colliders = new List<Collider> ();

		static Physics () { StandIn.Hooks.reset += () => s_colliders.Clear (); }

		internal static void Register (Collider c) { s_colliders.Add (c); }

		public static bool Raycast (Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			RaycastHit hit;
			return Raycast (ray, out hit, maxDistance, layerMask);
		}

		/// <summary>The nearest hit among enabled colliders on active objects in the layer mask.</summary>
		public static bool Raycast (Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit ();
			s_colliders.RemoveAll (c => c == null);
			bool any = false;
			foreach (var c in s_colliders.ToArray ()) {
				RaycastHit h;
				if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast (ray, out h, maxDistance) && (!any || h.distance < hitInfo.distance)) {
					hitInfo = h;
					any = true;
				}
			}
			return any;
		}
	}

	public class Collider : Component
	{
		bool m_Enabled = true;

		internal Collider () { Physics.Register (this); }

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		/// <summary>Casts the ray against this collider alone (enabled, on an active object).</summary>
		public bool Raycast (Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit ();
			float distance;
			Vector3 normal;
			if (this == null || !m_Enabled || !m_live || !Cast (ray, out distance, out normal) || distance > maxDistance)
				return false;
			hitInfo = new RaycastHit { m_Collider = this, m_Point = ray.GetPoint (distance), m_Normal = normal, m_Distance = distance };
			return true;
		}

		internal virtual bool Cast (Ray ray, out float distance, out Vector3 normal)
		{
			distance = 0f; normal = Vector3.zero;
			return false;
		}
	}

	public class SphereCollider : Collider
	{
		float m_Radius = 0.5f;
		Vector3 m_Center;
		public float radius { get { return m_Radius; } set { m_Radius = value; } }
		public Vector3 center { get { return m_Center; } set { m_Center = value; } }

		internal override bool Cast (Ray ray, out float distance, out Vector3 normal)
		{
			distance = 0f; normal = Vector3.zero;
			Vector3 s = transform.lossyScale;
			Vector3 c = transform.TransformPoint (m_Center);
			float r = m_Radius * Math.Max (Math.Abs (s.x), Math.Max (Math.Abs (s.y), Math.Abs (s.z)));
			Vector3 f = ray.origin - c;
			float b = Vector3.Dot (f, ray.direction), cc = f.sqrMagnitude - r * r;
			float disc = b * b - cc;
			if (cc <= 0f || b > 0f || disc < 0f)
				return false;
			distance = -b - Mathf.Sqrt (disc);
			normal = (ray.GetPoint (distance) - c).normalized;
			return true;
		}
	}

	public class MeshCollider : Collider
	{
		/// <summary>Front faces (clockwise seen from the ray's side) of the MeshFilter's mesh on this GameObject.</summary>
		internal override bool Cast (Ray ray, out float distance, out Vector3 normal)
		{
			distance = float.PositiveInfinity; normal = Vector3.zero;
			// The mesh is read from this GameObject's MeshFilter on every cast. Unity's
			// MeshCollider instead keeps its own sharedMesh, which is taken from the MeshFilter
			// only when the collider is added, so swapping the filter's mesh later changes what
			// this stub hits but not what Unity hits.
			var filter = GetComponent<MeshFilter> ();
			var mesh = filter != null ? filter.sharedMesh : null;
			if (mesh == null)
				return false;
			var m = transform.localToWorldMatrix;
			Vector3[] v = mesh.vertices;
			for (int i = 0; i < v.Length; i++) v[i] = m.MultiplyPoint3x4 (v[i]);
			int[] tris = mesh.triangles;
			for (int i = 0; i + 2 < tris.Length; i += 3) {
				Vector3 a = v[tris[i]], e1 = v[tris[i + 1]] - a, e2 = v[tris[i + 2]] - a;
				Vector3 n = Vector3.Cross (e1, e2);
				if (Vector3.Dot (n, ray.direction) >= 0f) continue;
				Vector3 p = Vector3.Cross (ray.direction, e2);
				float det = Vector3.Dot (e1, p);
				if (Math.Abs (det) < 1e-12f) continue;
				Vector3 t0 = ray.origin - a;
				float u = Vector3.Dot (t0, p) / det;
				if (u < 0f || u > 1f) continue;
				Vector3 q = Vector3.Cross (t0, e1);
				float w = Vector3.Dot (ray.direction, q) / det;
				if (w < 0f || u + w > 1f) continue;
				float t = Vector3.Dot (e2, q) / det;
				if (t >= 0f && t < distance) { distance = t; normal = n.normalized; }
			}
			return !float.IsPositiveInfinity (distance);
		}
	}

	/// <summary>Holds its settings; nothing is simulated, so forces move nothing.</summary>
	public class Rigidbody : Component
	{
		bool m_IsKinematic;
		public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
		/// <summary>
		/// AddForce and AddTorque have empty bodies here, so the body never moves or turns. In
		/// Unity they act on a non-kinematic Rigidbody at the next physics step.
		/// </summary>
		public void AddForce (Vector3 force, ForceMode mode) { }
		public void AddTorque (Vector3 torque, ForceMode mode) { }
	}
}

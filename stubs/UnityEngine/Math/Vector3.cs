// Stand-in for UnityEngine.Vector3 (the engine's 3D vector), written from the members src calls.
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Vector3 : IEquatable<Vector3>
	{
		public const float kEpsilon = 0.00001f;
		public float x;
		public float y;
		public float z;

		public Vector3 (float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public Vector3 (float x, float y) { this.x = x; this.y = y; z = 0f; }

		public float this[int index]
		{
			get { switch (index) { case 0: return x; case 1: return y; case 2: return z; default: throw new IndexOutOfRangeException ("Invalid Vector3 index!"); } }
			set { switch (index) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; default: throw new IndexOutOfRangeException ("Invalid Vector3 index!"); } }
		}

		public static Vector3 zero { get { return new Vector3 (0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3 (1f, 1f, 1f); } }
		public static Vector3 up { get { return new Vector3 (0f, 1f, 0f); } }
		public static Vector3 down { get { return new Vector3 (0f, -1f, 0f); } }
		public static Vector3 left { get { return new Vector3 (-1f, 0f, 0f); } }
		public static Vector3 right { get { return new Vector3 (1f, 0f, 0f); } }
		public static Vector3 forward { get { return new Vector3 (0f, 0f, 1f); } }
		public static Vector3 back { get { return new Vector3 (0f, 0f, -1f); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return (float)Math.Sqrt (x * x + y * y + z * z); } }
		public Vector3 normalized { get { return Normalize (this); } }

		public void Set (float newX, float newY, float newZ) { x = newX; y = newY; z = newZ; }
		public void Normalize () { this = Normalize (this); }

		public static Vector3 Normalize (Vector3 value)
		{
			float m = value.magnitude;
			return m > kEpsilon ? value / m : zero;
		}
		public static float Magnitude (Vector3 vector) { return vector.magnitude; }
		public static float SqrMagnitude (Vector3 vector) { return vector.sqrMagnitude; }
		public static float Dot (Vector3 lhs, Vector3 rhs) { return lhs.x * rhs.x + lhs.y * rhs.y + lhs.z * rhs.z; }
		public static Vector3 Cross (Vector3 lhs, Vector3 rhs)
		{
			return new Vector3 (lhs.y * rhs.z - lhs.z * rhs.y, lhs.z * rhs.x - lhs.x * rhs.z, lhs.x * rhs.y - lhs.y * rhs.x);
		}
		public static Vector3 Scale (Vector3 a, Vector3 b) { return new Vector3 (a.x * b.x, a.y * b.y, a.z * b.z); }
		public static float Distance (Vector3 a, Vector3 b) { return (a - b).magnitude; }
		public static Vector3 Lerp (Vector3 a, Vector3 b, float t) { return LerpUnclamped (a, b, Mathf.Clamp01 (t)); }
		public static Vector3 LerpUnclamped (Vector3 a, Vector3 b, float t)
		{
			return new Vector3 (a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}
		public static Vector3 Min (Vector3 lhs, Vector3 rhs) { return new Vector3 (Math.Min (lhs.x, rhs.x), Math.Min (lhs.y, rhs.y), Math.Min (lhs.z, rhs.z)); }
		public static Vector3 Max (Vector3 lhs, Vector3 rhs) { return new Vector3 (Math.Max (lhs.x, rhs.x), Math.Max (lhs.y, rhs.y), Math.Max (lhs.z, rhs.z)); }

		/// <summary>Unsigned angle in degrees between the two vectors.</summary>
		public static float Angle (Vector3 from, Vector3 to)
		{
			float d = (float)Math.Sqrt (from.sqrMagnitude * to.sqrMagnitude);
			if (d < 1e-15f)
				return 0f;
			return (float)Math.Acos (Mathf.Clamp (Dot (from, to) / d, -1f, 1f)) * Mathf.Rad2Deg;
		}

		/// <summary>Spherical interpolation: the direction turns and the length is interpolated linearly.</summary>
		public static Vector3 Slerp (Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp01 (t);
			float ma = a.magnitude, mb = b.magnitude;
			if (ma < kEpsilon || mb < kEpsilon)
				return LerpUnclamped (a, b, t);
			Vector3 da = a / ma, db = b / mb;
			float dot = Mathf.Clamp (Dot (da, db), -1f, 1f);
			float m = ma + (mb - ma) * t;
			if (dot > 1f - kEpsilon)
				return Normalize (LerpUnclamped (da, db, t)) * m;
			Vector3 axis = Cross (da, db);
			if (axis.sqrMagnitude < kEpsilon * kEpsilon) {
				// opposite directions: turn about any axis perpendicular to a
				axis = Cross (da, Math.Abs (da.x) < 0.9f ? right : up);
			}
			float angle = (float)Math.Acos (dot) * t * Mathf.Rad2Deg;
			return Quaternion.AngleAxis (angle, axis) * da * m;
		}

		public static Vector3 operator + (Vector3 a, Vector3 b) { return new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator - (Vector3 a, Vector3 b) { return new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator - (Vector3 a) { return new Vector3 (-a.x, -a.y, -a.z); }
		public static Vector3 operator * (Vector3 a, float d) { return new Vector3 (a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator * (float d, Vector3 a) { return new Vector3 (a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator / (Vector3 a, float d) { return new Vector3 (a.x / d, a.y / d, a.z / d); }
		public static bool operator == (Vector3 lhs, Vector3 rhs) { return (lhs - rhs).sqrMagnitude < kEpsilon * kEpsilon; }
		public static bool operator != (Vector3 lhs, Vector3 rhs) { return !(lhs == rhs); }

		public bool Equals (Vector3 other) { return x.Equals (other.x) && y.Equals (other.y) && z.Equals (other.z); }
		public override bool Equals (object other) { return other is Vector3 && Equals ((Vector3)other); }
		public override int GetHashCode () { return x.GetHashCode () ^ (y.GetHashCode () << 2) ^ (z.GetHashCode () >> 2); }
		public override string ToString ()
		{
			return string.Format (CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}
	}
}

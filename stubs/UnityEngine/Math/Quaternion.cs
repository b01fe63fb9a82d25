// Stand-in for UnityEngine.Quaternion (the engine's rotations). Unity's conventions: left-handed axes,
// Euler(x, y, z) turns about Z, then X, then Y; eulerAngles come back in [0, 360).
using System;
using System.Globalization;

namespace UnityEngine
{
	[Serializable]
	public struct Quaternion : IEquatable<Quaternion>
	{
		public const float kEpsilon = 0.000001f;
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion (float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion (0f, 0f, 0f, 1f); } }

		public Vector3 eulerAngles
		{
			get
			{
				// rotation matrix entries of Ry * Rx * Rz
				float m02 = 2f * (x * z + w * y), m22 = 1f - 2f * (x * x + y * y);
				float m10 = 2f * (x * y + w * z), m11 = 1f - 2f * (x * x + z * z);
				float m12 = 2f * (y * z - w * x);
				float m00 = 1f - 2f * (y * y + z * z), m20 = 2f * (x * z - w * y);
				float ex, ey, ez;
				if (m12 < -0.999999f || m12 > 0.999999f) {
					ex = m12 < 0f ? (float)Math.PI / 2f : -(float)Math.PI / 2f;
					ey = (float)Math.Atan2 (-m20, m00);
					ez = 0f;
				} else {
					ex = (float)Math.Asin (-m12);
					ey = (float)Math.Atan2 (m02, m22);
					ez = (float)Math.Atan2 (m10, m11);
				}
				return new Vector3 (Wrap (ex * Mathf.Rad2Deg), Wrap (ey * Mathf.Rad2Deg), Wrap (ez * Mathf.Rad2Deg));
			}
			set { this = Euler (value); }
		}

		static float Wrap (float degrees)
		{
			degrees %= 360f;
			if (degrees < 0f)
				degrees += 360f;
			return degrees >= 360f ? 0f : degrees + 0f;	// + 0f turns -0 into 0
		}

		public static Quaternion AngleAxis (float angle, Vector3 axis)
		{
			axis = axis.normalized;
			if (axis.sqrMagnitude == 0f)
				return identity;
			double h = angle * Mathf.Deg2Rad * 0.5;
			float s = (float)Math.Sin (h);
			return new Quaternion (axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos (h));
		}

		public static Quaternion Euler (float x, float y, float z)
		{
			return AngleAxis (y, Vector3.up) * AngleAxis (x, Vector3.right) * AngleAxis (z, Vector3.forward);
		}
		public static Quaternion Euler (Vector3 euler) { return Euler (euler.x, euler.y, euler.z); }

		public static float Dot (Quaternion a, Quaternion b) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

		public static Quaternion Inverse (Quaternion rotation)
		{
			float n = Dot (rotation, rotation);
			if (n == 0f)
				return rotation;
			return new Quaternion (-rotation.x / n, -rotation.y / n, -rotation.z / n, rotation.w / n);
		}

		public static Quaternion Normalize (Quaternion q)
		{
			float m = (float)Math.Sqrt (Dot (q, q));
			return m < Mathf.Epsilon ? identity : new Quaternion (q.x / m, q.y / m, q.z / m, q.w / m);
		}
		public Quaternion normalized { get { return Normalize (this); } }

		/// <summary>Angle in degrees between two rotations.</summary>
		public static float Angle (Quaternion a, Quaternion b)
		{
			float dot = Math.Min (Math.Abs (Dot (a, b)), 1f);
			return dot > 1f - kEpsilon ? 0f : (float)Math.Acos (dot) * 2f * Mathf.Rad2Deg;
		}

		public static Quaternion Lerp (Quaternion a, Quaternion b, float t) { return LerpUnclamped (a, b, Mathf.Clamp01 (t)); }
		public static Quaternion LerpUnclamped (Quaternion a, Quaternion b, float t)
		{
			if (Dot (a, b) < 0f)
				b = new Quaternion (-b.x, -b.y, -b.z, -b.w);
			return Normalize (new Quaternion (a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t));
		}

		public static Quaternion Slerp (Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01 (t);
			float dot = Dot (a, b);
			if (dot < 0f) {
				dot = -dot;
				b = new Quaternion (-b.x, -b.y, -b.z, -b.w);
			}
			if (dot > 0.9995f)
				return LerpUnclamped (a, b, t);
			double theta = Math.Acos (dot), s = Math.Sin (theta);
			float wa = (float)(Math.Sin ((1 - t) * theta) / s), wb = (float)(Math.Sin (t * theta) / s);
			return Normalize (new Quaternion (a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb));
		}

		public static Quaternion FromToRotation (Vector3 fromDirection, Vector3 toDirection)
		{
			Vector3 f = fromDirection.normalized, t = toDirection.normalized;
			float dot = Vector3.Dot (f, t);
			if (dot < -1f + kEpsilon) {
				Vector3 axis = Vector3.Cross (f, Math.Abs (f.x) < 0.9f ? Vector3.right : Vector3.up);
				return AngleAxis (180f, axis);
			}
			Vector3 c = Vector3.Cross (f, t);
			return Normalize (new Quaternion (c.x, c.y, c.z, 1f + dot));
		}

		public static Quaternion LookRotation (Vector3 forward) { return LookRotation (forward, Vector3.up); }

		/// <summary>The rotation whose forward (+Z) is <paramref name="forward"/> and whose up (+Y) leans toward <paramref name="upwards"/>.</summary>
		public static Quaternion LookRotation (Vector3 forward, Vector3 upwards)
		{
			Vector3 f = forward.normalized;
			// A zero forward returns identity silently here. Unity also returns identity, but it
			// logs a "Look rotation viewing vector is zero" message.
			if (f.sqrMagnitude == 0f)
				return identity;
			Vector3 r = Vector3.Cross (upwards, f);
			if (r.sqrMagnitude < 1e-12f)
				return FromToRotation (Vector3.forward, f);
			r = r.normalized;
			Vector3 u = Vector3.Cross (f, r);
			return FromBasis (r, u, f);
		}

		/// <summary>The rotation taking the X, Y and Z axes to the given orthonormal columns.</summary>
		internal static Quaternion FromBasis (Vector3 c0, Vector3 c1, Vector3 c2)
		{
			float m00 = c0.x, m10 = c0.y, m20 = c0.z, m01 = c1.x, m11 = c1.y, m21 = c1.z, m02 = c2.x, m12 = c2.y, m22 = c2.z;
			float trace = m00 + m11 + m22;
			Quaternion q;
			if (trace > 0f) {
				float s = (float)Math.Sqrt (trace + 1f) * 2f;
				q = new Quaternion ((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
			} else if (m00 > m11 && m00 > m22) {
				float s = (float)Math.Sqrt (1f + m00 - m11 - m22) * 2f;
				q = new Quaternion (0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			} else if (m11 > m22) {
				float s = (float)Math.Sqrt (1f + m11 - m00 - m22) * 2f;
				q = new Quaternion ((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
			} else {
				float s = (float)Math.Sqrt (1f + m22 - m00 - m11) * 2f;
				q = new Quaternion ((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
			}
			return Normalize (q);
		}

		public static Quaternion operator * (Quaternion lhs, Quaternion rhs)
		{
			return new Quaternion (
				lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
				lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
				lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
				lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
		}

		public static Vector3 operator * (Quaternion rotation, Vector3 point)
		{
			float x2 = rotation.x * 2f, y2 = rotation.y * 2f, z2 = rotation.z * 2f;
			float xx = rotation.x * x2, yy = rotation.y * y2, zz = rotation.z * z2;
			float xy = rotation.x * y2, xz = rotation.x * z2, yz = rotation.y * z2;
			float wx = rotation.w * x2, wy = rotation.w * y2, wz = rotation.w * z2;
			return new Vector3 (
				(1f - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z,
				(xy + wz) * point.x + (1f - (xx + zz)) * point.y + (yz - wx) * point.z,
				(xz - wy) * point.x + (yz + wx) * point.y + (1f - (xx + yy)) * point.z);
		}

		public static bool operator == (Quaternion lhs, Quaternion rhs) { return Dot (lhs, rhs) > 1f - kEpsilon; }
		public static bool operator != (Quaternion lhs, Quaternion rhs) { return !(lhs == rhs); }

		public bool Equals (Quaternion other) { return x.Equals (other.x) && y.Equals (other.y) && z.Equals (other.z) && w.Equals (other.w); }
		public override bool Equals (object other) { return other is Quaternion && Equals ((Quaternion)other); }
		public override int GetHashCode () { return x.GetHashCode () ^ (y.GetHashCode () << 2) ^ (z.GetHashCode () >> 2) ^ (w.GetHashCode () >> 1); }
		public override string ToString ()
		{
			return string.Format (CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
		}
	}
}

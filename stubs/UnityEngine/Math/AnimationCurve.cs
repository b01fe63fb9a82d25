// Stand-in for UnityEngine.AnimationCurve and UnityEngine.Keyframe (the engine's keyed float curves):
// cubic Hermite between keys from their tangents, clamped to the end keys outside them.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		float m_Time, m_Value, m_InTangent, m_OutTangent;

		public Keyframe (float time, float value) : this (time, value, 0f, 0f) { }
		public Keyframe (float time, float value, float inTangent, float outTangent)
		{
			m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
		}

		public float time { get { return m_Time; } set { m_Time = value; } }
		public float value { get { return m_Value; } set { m_Value = value; } }
		public float inTangent { get { return m_InTangent; } set { m_InTangent = value; } }
		public float outTangent { get { return m_OutTangent; } set { m_OutTangent = value; } }
	}

	[Serializable]
	public class AnimationCurve
	{
		Keyframe[] m_Curve;

		public AnimationCurve (params Keyframe[] keys) { this.keys = keys; }
		public AnimationCurve () : this (new Keyframe[0]) { }

		/// <summary>A copy of the keys, by time; setting sorts a copy.</summary>
		public Keyframe[] keys
		{
			get { return m_Curve == null ? new Keyframe[0] : (Keyframe[])m_Curve.Clone (); }
			set
			{
				m_Curve = value == null ? new Keyframe[0] : (Keyframe[])value.Clone ();
				Array.Sort (m_Curve, (a, b) => a.time.CompareTo (b.time));
			}
		}

		public int length { get { return m_Curve == null ? 0 : m_Curve.Length; } }
		public Keyframe this[int index] { get { return m_Curve[index]; } }

		/// <summary>
		/// Always clamps to the end keys outside the key range and uses plain Hermite tangents,
		/// whereas Unity also honours preWrapMode, postWrapMode and weighted tangents, which this
		/// stub does not have.
		/// </summary>
		public float Evaluate (float time)
		{
			if (m_Curve == null || m_Curve.Length == 0)
				return 0f;
			if (time <= m_Curve[0].time)
				return m_Curve[0].value;
			int last = m_Curve.Length - 1;
			if (time >= m_Curve[last].time)
				return m_Curve[last].value;
			int i = 1;
			while (m_Curve[i].time < time)
				i++;
			Keyframe k0 = m_Curve[i - 1], k1 = m_Curve[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f)
				return k1.value;
			if (float.IsInfinity (k0.outTangent) || float.IsInfinity (k1.inTangent))
				return k0.value;
			float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * k0.value
				+ (s3 - 2f * s2 + s) * dt * k0.outTangent
				+ (-2f * s3 + 3f * s2) * k1.value
				+ (s3 - s2) * dt * k1.inTangent;
		}
	}
}

// Stand-in for UnityEngine.Random (the engine's global random generator): an xorshift128 whose whole
// state is the copyable Random.State, seeded by InitState; starts from seed 0 and again at each host reset.
using System;

namespace UnityEngine
{
	public sealed class Random
	{
		[Serializable]
		public struct State
		{
			internal uint s0, s1, s2, s3;
		}

		static State s_State;

		static Random ()
		{
			InitState (0);
			StandIn.Hooks.reset += () => InitState (0);
		}

		public static State state { get { return s_State; } set { s_State = value; } }

		public static void InitState (int seed)
		{
			uint s = (uint)seed;
			s_State.s0 = s;
			s_State.s1 = s = s * 1812433253u + 1u;
			s_State.s2 = s = s * 1812433253u + 1u;
			s_State.s3 = s * 1812433253u + 1u;
		}

		static uint Next ()
		{
			uint t = s_State.s0 ^ (s_State.s0 << 11);
			s_State.s0 = s_State.s1;
			s_State.s1 = s_State.s2;
			s_State.s2 = s_State.s3;
			s_State.s3 = s_State.s3 ^ (s_State.s3 >> 19) ^ t ^ (t >> 8);
			return s_State.s3;
		}

		/// <summary>In [0, 1], both ends included.</summary>
		public static float value { get { return (Next () & 0x7FFFFFu) / 8388607f; } }

		/// <summary>In [min, max], both ends included.</summary>
		public static float Range (float min, float max) { return min + (max - min) * value; }

		/// <summary>In [min, max): max is excluded; min when the range is empty.</summary>
		public static int Range (int min, int max)
		{
			if (min < max)
				return min + (int)(Next () % (uint)(max - min));
			if (min > max)
				return min - (int)(Next () % (uint)(min - max));
			return min;
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = Range (0f, 2f * Mathf.PI), r = Mathf.Sqrt (value);
				return new Vector2 (Mathf.Cos (angle) * r, Mathf.Sin (angle) * r);
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range (-1f, 1f), angle = Range (0f, 2f * Mathf.PI), r = Mathf.Sqrt (1f - z * z);
				return new Vector3 (Mathf.Cos (angle) * r, Mathf.Sin (angle) * r, z);
			}
		}
	}
}

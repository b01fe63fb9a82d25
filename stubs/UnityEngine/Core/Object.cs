// Stand-in for UnityEngine.Object: base of every engine object, with the engine's "fake null"
// (a destroyed object compares equal to null), deferred Destroy, Find and Instantiate.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
		DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
	}

	public class Object
	{
		static int s_nextId;
		int m_id;
		internal bool m_destroyed;
		internal string m_name = "";

		public string name
		{
			get { var c = this as Component; return c != null && c.m_gameObject != null ? c.m_gameObject.m_name : m_name; }
			set { var c = this as Component; if (c != null && c.m_gameObject != null) c.m_gameObject.m_name = value; else m_name = value; }
		}
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID () { if (m_id == 0) m_id = ++s_nextId; return m_id; }
		public override int GetHashCode () { return GetInstanceID (); }
		public override bool Equals (object other)
		{
			var o = other as Object;
			if (other != null && o == null) return false;
			return this == o;
		}
		/// <summary>
		/// This uses the object's own m_name, so a component prints its own name (usually empty)
		/// rather than its GameObject's, unlike Unity.
		/// </summary>
		public override string ToString () { return m_name + " (" + GetType ().FullName + ")"; }

		internal static bool IsNull (Object o) { return (object)o == null || o.m_destroyed; }

		public static bool operator == (Object x, Object y)
		{
			bool xn = IsNull (x), yn = IsNull (y);
			if (xn || yn) return xn && yn;
			return ReferenceEquals (x, y);
		}
		public static bool operator != (Object x, Object y) { return !(x == y); }
		public static implicit operator bool (Object exists) { return !IsNull (exists); }

		public static void Destroy (Object obj) { Engine.DestroyLater (obj); }
		public static void DestroyImmediate (Object obj) { Engine.DestroyNow (obj); }
		public static void DontDestroyOnLoad (Object target)
		{
			// For a child object, this stub marks the root of its hierarchy, while Unity warns
			// that DontDestroyOnLoad works only on root GameObjects.
			var go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (IsNull (go)) return;
			var t = go.transform;
			while (t.parent != null) t = t.parent;
			t.gameObject.m_dontDestroy = true;
		}

		public static T FindObjectOfType<T> () where T : Object
		{
			var all = Engine.FindLive (typeof (T), true);
			return all.Count > 0 ? (T)all[0] : null;
		}
		public static T[] FindObjectsOfType<T> () where T : Object
		{
			var all = Engine.FindLive (typeof (T), false);
			var r = new T[all.Count];
			for (int i = 0; i < r.Length; i++) r[i] = (T)all[i];
			return r;
		}

		public static T Instantiate<T> (T original) where T : Object { return (T)Serializer.Instantiate (original); }
	}
}

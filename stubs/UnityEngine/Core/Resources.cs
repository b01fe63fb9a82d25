// Stand-in for UnityEngine.Resources: assets read from JSON under the repository's Resources/ folder
// (see StandIn.Assets), plus objects the host registers at a path.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
	public sealed class Resources
	{
		public static T Load<T> (string path) where T : Object { return (T)Assets.Load (path, typeof (T)); }
		public static Object Load (string path, Type systemTypeInstance) { return Assets.Load (path, systemTypeInstance); }
		public static T[] LoadAll<T> (string path) where T : Object
		{
			var all = Assets.LoadAll (path, typeof (T));
			var r = new T[all.Count];
			for (int i = 0; i < r.Length; i++) r[i] = (T)all[i];
			return r;
		}
		public static Object[] FindObjectsOfTypeAll (Type type)
		{
			var seen = new HashSet<Object> ();
			var r = new List<Object> ();
			Action<Object> add = o => { if (!Object.IsNull (o) && type.IsInstanceOfType (o) && seen.Add (o)) r.Add (o); };
			foreach (var g in Engine.gameObjects)
			{
				add (g);
				foreach (var c in g.m_components) add (c);
			}
			foreach (var so in Engine.scriptables) add (so);
			foreach (var a in Assets.All ()) add (a);
			return r.ToArray ();
		}
	}
}

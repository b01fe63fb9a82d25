// Stand-in engine: the object registry and lifecycle (Awake/OnEnable/OnDisable/OnDestroy, deferred
// destroys, AddComponent with [RequireComponent]) behind UnityEngine.Object, GameObject and Component.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
	internal static class Engine
	{
		internal static readonly List<GameObject> gameObjects = new List<GameObject> ();
		/// <summary>Components in creation order, pruned of destroyed ones each frame.</summary>
		internal static readonly List<Component> components = new List<Component> ();
		/// <summary>ScriptableObjects made by CreateInstance, Instantiate or asset load.</summary>
		internal static readonly List<ScriptableObject> scriptables = new List<ScriptableObject> ();
		static readonly List<Object> s_pendingDestroy = new List<Object> ();
		/// <summary>Above zero while Instantiate builds a copy: no lifecycle calls until it is whole.</summary>
		internal static int suspended;

		internal static void Clear ()
		{
			gameObjects.Clear (); components.Clear (); scriptables.Clear (); s_pendingDestroy.Clear (); suspended = 0;
		}

		#region components
		internal static Component AddComponent (GameObject go, Type type)
		{
			// Unity reports use of a destroyed GameObject with a MissingReferenceException, but
			// this stub throws a NullReferenceException instead.
			if (Object.IsNull (go)) throw new NullReferenceException ("AddComponent on a destroyed GameObject");
			if (type == typeof (RectTransform)) return MakeRectTransform (go);
			if (type == typeof (Transform)) return go.m_transform;
			if (type.IsAbstract || !typeof (Component).IsAssignableFrom (type))
			{
				Debug.LogError ("AddComponent: cannot add " + type);
				return null;
			}
			foreach (RequireComponent rc in type.GetCustomAttributes (typeof (RequireComponent), true))
				foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && go.GetComponent (req) == null && !req.IsAbstract)
						AddComponent (go, req);
			var c = CreateComponent (go, type);
			Serializer.FillDefaults (c);
			Refresh (c);
			return c;
		}

		/// <summary>A new component on go, with no lifecycle call yet.</summary>
		internal static Component CreateComponent (GameObject go, Type type)
		{
			var c = (Component)Serializer.New (type);
			c.m_gameObject = go;
			go.m_components.Add (c);
			components.Add (c);
			return c;
		}

		/// <summary>A GameObject's Transform replaced by a RectTransform holding the same place and children.</summary>
		internal static RectTransform MakeRectTransform (GameObject go)
		{
			var old = go.m_transform;
			var rt = old as RectTransform;
			if (rt != null) return rt;
			rt = new RectTransform ();
			rt.m_gameObject = go;
			rt.CopyFrom (old);
			var parent = old.m_parent;
			if (parent != null) parent.m_children[parent.m_children.IndexOf (old)] = rt;
			rt.m_parent = parent;
			foreach (var ch in old.m_children) { ch.m_parent = rt; rt.m_children.Add (ch); }
			old.m_children.Clear ();
			old.m_parent = null;
			old.m_destroyed = true;
			go.m_components[0] = rt;
			go.m_transform = rt;
			return rt;
		}
		#endregion

		#region lifecycle
		/// <summary>Brings a component's Awake/OnEnable/OnDisable state in line with its GameObject and enabled flag.</summary>
		internal static void Refresh (Component c)
		{
			if (suspended > 0 || c.m_destroyed || c is Transform) return;
			var go = c.m_gameObject;
			if (go.isAsset) return;
			bool active = go.activeInHierarchy;
			if (active && !c.m_awoken)
			{
				c.m_awoken = true;
				Messages.Call (c, Messages.Info (c).Awake);
				if (c.m_destroyed) return;
				active = go.activeInHierarchy;
			}
			var b = c as Behaviour;
			bool live = active && (b == null || b.m_enabled);
			if (live && !c.m_live)
			{
				c.m_live = true;
				Messages.Call (c, Messages.Info (c).OnEnable);
			}
			else if (!live && c.m_live)
			{
				c.m_live = false;
				Messages.Call (c, Messages.Info (c).OnDisable);
			}
			if (!active && c is MonoBehaviour) Coroutines.StopAll ((MonoBehaviour)c);
		}

		internal static void RefreshTree (GameObject go)
		{
			if (suspended > 0 || go.m_destroyed) return;
			foreach (var c in go.m_components.ToArray ()) Refresh (c);
			foreach (var ch in go.m_transform.m_children.ToArray ()) RefreshTree (ch.m_gameObject);
		}

		/// <summary>Awake and OnEnable of a ScriptableObject once it exists.</summary>
		internal static void EnableAsset (ScriptableObject so)
		{
			scriptables.Add (so);
			Messages.Send (so, "Awake");
			so.m_live = true;
			Messages.Send (so, "OnEnable");
		}
		#endregion

		#region destroy
		internal static void DestroyLater (Object obj)
		{
			if (!Object.IsNull (obj) && !s_pendingDestroy.Contains (obj)) s_pendingDestroy.Add (obj);
		}

		internal static void FlushDestroys ()
		{
			while (s_pendingDestroy.Count > 0)
			{
				var list = s_pendingDestroy.ToArray ();
				s_pendingDestroy.Clear ();
				foreach (var o in list) DestroyNow (o);
			}
		}

		internal static void DestroyNow (Object obj)
		{
			if (Object.IsNull (obj)) return;
			var go = obj as GameObject;
			if (go != null) { DestroyTree (go); return; }
			// Unity refuses to destroy a Transform and logs an error asking for the GameObject to
			// be destroyed. This stub destroys the Transform's whole GameObject tree instead.
			if (obj is Transform) { DestroyTree (((Transform)obj).m_gameObject); return; }
			var c = obj as Component;
			if (c != null)
			{
				Shutdown (c);
				if (c.m_awoken) Messages.Call (c, Messages.Info (c).OnDestroy);
				c.m_destroyed = true;
				RemoveRef (c.m_gameObject.m_components, c);
				return;
			}
			var so = obj as ScriptableObject;
			if (so != null)
			{
				if (so.m_live) { so.m_live = false; Messages.Send (so, "OnDisable"); }
				Messages.Send (so, "OnDestroy");
				RemoveRef (scriptables, so);
			}
			obj.m_destroyed = true;
		}

		static void Shutdown (Component c)
		{
			if (c.m_live) { c.m_live = false; Messages.Call (c, Messages.Info (c).OnDisable); }
			if (c is MonoBehaviour) Coroutines.StopAll ((MonoBehaviour)c);
		}

		static void DestroyTree (GameObject root)
		{
			var all = new List<GameObject> ();
			Collect (root, all);
			foreach (var g in all)
				foreach (var c in g.m_components.ToArray ()) Shutdown (c);
			foreach (var g in all)
				foreach (var c in g.m_components.ToArray ())
					if (c.m_awoken && !c.m_destroyed) Messages.Call (c, Messages.Info (c).OnDestroy);
			foreach (var g in all)
			{
				foreach (var c in g.m_components) c.m_destroyed = true;
				g.m_destroyed = true;
				RemoveRef (gameObjects, g);
			}
			root.m_transform.Attach (null);
		}

		/// <summary>List.Remove by reference: destroyed objects compare equal to each other (fake null).</summary>
		internal static void RemoveRef<T> (List<T> list, T item) where T : class
		{
			int i = list.FindIndex (x => ReferenceEquals (x, item));
			if (i >= 0) list.RemoveAt (i);
		}

		static void Collect (GameObject go, List<GameObject> into)
		{
			into.Add (go);
			foreach (var ch in go.m_transform.m_children) Collect (ch.m_gameObject, into);
		}
		#endregion

		#region queries
		/// <summary>Live scene objects (not prefab assets, active in hierarchy) of a type, in creation order.</summary>
		internal static List<Object> FindLive (Type type, bool first)
		{
			var r = new List<Object> ();
			foreach (var c in components)
				if (!c.m_destroyed && type.IsInstanceOfType (c) && !c.m_gameObject.isAsset && c.m_gameObject.activeInHierarchy)
				{
					r.Add (c);
					if (first) return r;
				}
			if (type.IsAssignableFrom (typeof (GameObject)))
				foreach (var g in gameObjects)
					if (!g.isAsset && g.activeInHierarchy) r.Add (g);
			foreach (var so in scriptables)
				if (type.IsInstanceOfType (so)) r.Add (so);
			return r;
		}

		/// <summary>The live components to send a per-frame message to, snapshot in creation order.</summary>
		internal static Component[] Live ()
		{
			components.RemoveAll (c => c.m_destroyed);
			var r = new List<Component> (components.Count);
			foreach (var c in components)
				if (c.m_live) r.Add (c);
			return r.ToArray ();
		}
		#endregion
	}
}

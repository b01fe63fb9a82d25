// Stand-in for UnityEngine.GameObject: a named node holding a Transform and components, with active state.
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component> ();
		internal Transform m_transform;
		internal bool m_active = true;
		internal bool m_dontDestroy;
		internal bool m_asset;

		public GameObject () : this ("New Game Object") { }
		public GameObject (string name) : this (name, null) { }
		public GameObject (string name, params Type[] components)
		{
			this.name = name;
			m_transform = new Transform ();
			m_transform.m_gameObject = this;
			m_components.Add (m_transform);
			Engine.gameObjects.Add (this);
			if (components != null)
				foreach (var t in components) AddComponent (t);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any value is kept here, while Unity logs an error for a layer outside 0 to 31.
		/// </summary>
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted here, while Unity throws when the tag is not defined in the
		/// project.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool isStatic { get; set; }
		public bool CompareTag (string tag) { return this.tag == tag; }

		public bool activeSelf { get { return m_active; } }
		public bool activeInHierarchy
		{
			get
			{
				for (var t = m_transform; t != null; t = t.m_parent)
					if (!t.m_gameObject.m_active) return false;
				return true;
			}
		}
		/// <summary>True for a prefab asset and everything under one: no lifecycle, not found by Find.</summary>
		internal bool isAsset
		{
			get
			{
				for (var t = m_transform; t != null; t = t.m_parent)
					if (t.m_gameObject.m_asset) return true;
				return false;
			}
		}

		public void SetActive (bool value)
		{
			// On a destroyed GameObject this returns quietly, while Unity throws a
			// MissingReferenceException.
			if (m_active == value || m_destroyed) return;
			m_active = value;
			Engine.RefreshTree (this);
		}

		public T AddComponent<T> () where T : Component { return (T)AddComponent (typeof (T)); }
		public Component AddComponent (Type componentType) { return Engine.AddComponent (this, componentType); }

		public T GetComponent<T> () { return (T)(object)GetComponent (typeof (T)); }
		public Component GetComponent (Type type)
		{
			foreach (var c in m_components)
				if (type.IsInstanceOfType (c)) return c;
			return null;
		}
		public T[] GetComponents<T> ()
		{
			var r = new List<T> ();
			Collect (r, false, true);
			return r.ToArray ();
		}
		public T GetComponentInChildren<T> () { return GetComponentInChildren<T> (false); }
		public T GetComponentInChildren<T> (bool includeInactive)
		{
			var r = new List<T> ();
			Collect (r, true, includeInactive);
			return r.Count > 0 ? r[0] : default (T);
		}
		public T[] GetComponentsInChildren<T> () { return GetComponentsInChildren<T> (false); }
		public T[] GetComponentsInChildren<T> (bool includeInactive)
		{
			var r = new List<T> ();
			Collect (r, true, includeInactive);
			return r.ToArray ();
		}
		public T GetComponentInParent<T> ()
		{
			for (var t = m_transform; t != null; t = t.m_parent)
			{
				if (!t.m_gameObject.activeInHierarchy) continue;
				foreach (var c in t.m_gameObject.m_components)
					if (c is T) return (T)(object)c;
			}
			return default (T);
		}

		void Collect<T> (List<T> into, bool children, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (var c in m_components)
				if (c is T) into.Add ((T)(object)c);
			if (children)
				foreach (var ch in m_transform.m_children)
					ch.m_gameObject.Collect (into, true, includeInactive);
		}

		public void SendMessage (string methodName) { SendMessage (methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage (string methodName, object value) { SendMessage (methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage (string methodName, object value, SendMessageOptions options)
		{
			if (!activeInHierarchy) return;
			if (!Messages.Send (this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError ("SendMessage " + methodName + " has no receiver!");
		}
	}
}

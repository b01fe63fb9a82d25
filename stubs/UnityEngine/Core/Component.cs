// Stand-in for UnityEngine.Component, Behaviour, MonoBehaviour and ScriptableObject: the scripting base
// classes. Lifecycle messages are sent by name by StandIn.Engine; coroutines run in StandIn.Coroutines.
using System;
using System.Collections;
using StandIn;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;
		internal bool m_awoken, m_live, m_started;
		internal Messages.TypeInfo m_info;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.m_transform; } }
		/// <summary>
		/// Any string is compared as it is here; the engine reports a tag that is not defined as an
		/// error.
		/// </summary>
		public bool CompareTag (string tag) { return m_gameObject.tag == tag; }

		public T GetComponent<T> () { return m_gameObject.GetComponent<T> (); }
		public Component GetComponent (Type type) { return m_gameObject.GetComponent (type); }
		public T[] GetComponents<T> () { return m_gameObject.GetComponents<T> (); }
		public T GetComponentInChildren<T> () { return m_gameObject.GetComponentInChildren<T> (); }
		public T GetComponentInChildren<T> (bool includeInactive) { return m_gameObject.GetComponentInChildren<T> (includeInactive); }
		public T[] GetComponentsInChildren<T> () { return m_gameObject.GetComponentsInChildren<T> (); }
		public T[] GetComponentsInChildren<T> (bool includeInactive) { return m_gameObject.GetComponentsInChildren<T> (includeInactive); }
		public T GetComponentInParent<T> () { return m_gameObject.GetComponentInParent<T> (); }

		public void SendMessage (string methodName) { m_gameObject.SendMessage (methodName); }
		public void SendMessage (string methodName, object value) { m_gameObject.SendMessage (methodName, value); }
		public void SendMessage (string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage (methodName, value, options); }
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;
		public bool enabled
		{
			get { return m_enabled; }
			set { if (m_enabled == value) return; m_enabled = value; Engine.Refresh (this); }
		}
		/// <summary>True once OnEnable ran and until OnDisable: enabled and its GameObject active.</summary>
		public bool isActiveAndEnabled { get { return m_live; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine (IEnumerator routine) { return Coroutines.Start (this, routine); }
		public void StopCoroutine (IEnumerator routine) { Coroutines.Stop (this, routine); }
		public void StopCoroutine (Coroutine routine) { Coroutines.Stop (routine); }
		public void StopAllCoroutines () { Coroutines.StopAll (this); }
	}

	public class ScriptableObject : Object
	{
		internal bool m_live;
		public static T CreateInstance<T> () where T : ScriptableObject { return (T)CreateInstance (typeof (T)); }
		public static ScriptableObject CreateInstance (Type type)
		{
			var so = (ScriptableObject)Serializer.New (type);
			Serializer.FillDefaults (so);
			Engine.EnableAsset (so);
			return so;
		}
	}
}

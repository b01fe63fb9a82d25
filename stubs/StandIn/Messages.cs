// Stand-in engine: sends script messages (Awake, Update, OnTriggerEnter2D, ...) by name to components,
// whatever their access, with the reflection lookups cached per type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace StandIn
{
	public static class Messages
	{
		/// <summary>The lifecycle methods a type declares (null where absent).</summary>
		internal sealed class TypeInfo
		{
			public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnPreCull, OnGUI;
		}

		static readonly Dictionary<Type, TypeInfo> s_infos = new Dictionary<Type, TypeInfo> ();
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> s_methods = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]> ();
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		/// <summary>[0] the parameterless method of that name, [1] the one-parameter one; the most derived of each.</summary>
		static MethodInfo[] Lookup (Type type, string name)
		{
			var key = new KeyValuePair<Type, string> (type, name);
			MethodInfo[] r;
			if (s_methods.TryGetValue (key, out r)) return r;
			r = new MethodInfo[2];
			for (var t = type; t != null && t != typeof (UnityEngine.Object); t = t.BaseType)
				foreach (var m in t.GetMethods (Flags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					int n = m.GetParameters ().Length;
					if (n < 2 && r[n] == null) r[n] = m;
				}
			s_methods[key] = r;
			return r;
		}

		internal static TypeInfo Info (Component c)
		{
			if (c.m_info != null) return c.m_info;
			var t = c.GetType ();
			TypeInfo i;
			if (!s_infos.TryGetValue (t, out i))
			{
				i = new TypeInfo ();
				foreach (var f in typeof (TypeInfo).GetFields ())
					f.SetValue (i, Lookup (t, f.Name)[0]);
				s_infos[t] = i;
			}
			return c.m_info = i;
		}

		/// <summary>Calls m on target, logging (not throwing) what it throws; runs a returned IEnumerator as a coroutine.</summary>
		internal static object Call (object target, MethodInfo m, object[] args = null)
		{
			if (m == null) return null;
			object r;
			try { r = m.Invoke (target, args); }
			catch (TargetInvocationException e) { Host.RecordException (e.InnerException ?? e); return null; }
			var mb = target as MonoBehaviour;
			var routine = r as IEnumerator;
			if (routine != null && mb != null)
				Coroutines.Start (mb, routine);
			return r;
		}

		/// <summary>Sends a message to every component of a GameObject (enabled or not): the one-parameter
		/// form taking arg where declared, else the parameterless form. True if any component had one.</summary>
		public static bool Send (GameObject go, string method, object arg)
		{
			bool any = false;
			foreach (var c in go.m_components.ToArray ())
				if (!c.m_destroyed && SendTo (c, method, arg)) any = true;
			return any;
		}

		/// <summary>Sends a message with one argument to one object (or its parameterless form); true if it has one.</summary>
		internal static bool SendTo (object target, string method, object arg)
		{
			var ms = Lookup (target.GetType (), method);
			var p = ms[1] != null ? ms[1].GetParameters ()[0].ParameterType : null;
			if (p != null && (arg == null ? !p.IsValueType : p.IsInstanceOfType (arg)))
				Call (target, ms[1], new[] { arg });
			else if (ms[0] != null)
				Call (target, ms[0]);
			else return false;
			return true;
		}

		/// <summary>Sends a message to one object (a component or a ScriptableObject), parameterless.</summary>
		internal static void Send (UnityEngine.Object target, string method)
		{
			Call (target, Lookup (target.GetType (), method)[0]);
		}
	}
}

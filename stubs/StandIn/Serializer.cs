// Stand-in engine: what the engine's serializer does for scripts here: serialized-field defaults, the
// deep copy behind Instantiate, and filling objects from the JSON of a Resources asset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
	internal static class Serializer
	{
		static readonly Assembly s_engine = typeof (Object).Assembly;
		static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]> ();
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		const int MaxDepth = 10;

		static bool IsEngine (Type t) { return t.Assembly == s_engine; }

		/// <summary>A fresh instance built by its parameterless constructor (any access), else left unconstructed.</summary>
		internal static object New (Type t)
		{
			if (t.IsValueType) return Activator.CreateInstance (t);
			var ctor = t.GetConstructor (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (ctor == null) return RuntimeHelpers.GetUninitializedObject (t);
			try { return ctor.Invoke (null); }
			catch (TargetInvocationException e) { throw e.InnerException ?? e; }
		}

		#region fields
		/// <summary>The state copied for a type: for the game's types their serialized fields; for the engine
		/// stand-in's own types their plain state (every instance field below the core object classes but [NonSerialized] ones).</summary>
		internal static FieldInfo[] Fields (Type type)
		{
			FieldInfo[] r;
			if (s_fields.TryGetValue (type, out r)) return r;
			var list = new List<FieldInfo> ();
			for (var t = type; t != null && t != typeof (object) && t != typeof (ValueType) && !IsCore (t); t = t.BaseType)
				foreach (var f in t.GetFields (Declared))
					if (IsEngine (t) ? !f.IsNotSerialized : IsSerialized (f)) list.Add (f);
			return s_fields[type] = list.ToArray ();
		}

		static bool IsCore (Type t)
		{
			return t == typeof (Object) || t == typeof (GameObject) || t == typeof (Component) || t == typeof (Behaviour)
				|| t == typeof (MonoBehaviour) || t == typeof (ScriptableObject) || t == typeof (Transform) || t == typeof (RectTransform);
		}

		static bool IsSerialized (FieldInfo f)
		{
			if (f.IsInitOnly || f.IsLiteral) return false;
			if (!(f.IsPublic && !f.IsNotSerialized) && !f.IsDefined (typeof (SerializeField), true)) return false;
			return IsSerializable (f.FieldType, true);
		}

		static bool IsSerializable (Type t, bool allowCollection)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof (string) || typeof (Object).IsAssignableFrom (t)) return true;
			if (t.IsArray) return allowCollection && t.GetArrayRank () == 1 && IsSerializable (t.GetElementType (), false);
			if (IsList (t)) return allowCollection && IsSerializable (t.GetGenericArguments ()[0], false);
			if (typeof (Delegate).IsAssignableFrom (t) || t.IsInterface || t.IsAbstract || t.IsPointer) return false;
			if (IsEngine (t)) return true;
			return t.Assembly != typeof (object).Assembly && t.IsDefined (typeof (SerializableAttribute), false);
		}

		static bool IsList (Type t) { return t.IsGenericType && t.GetGenericTypeDefinition () == typeof (List<>); }
		/// <summary>A [Serializable] class or struct of the game (not an engine object, not a collection).</summary>
		static bool IsGameData (Type t) { return !IsEngine (t) && !t.IsPrimitive && !t.IsEnum && t != typeof (string) && !t.IsArray && !IsList (t) && !typeof (Object).IsAssignableFrom (t); }
		#endregion

		#region defaults
		/// <summary>Null serialized strings, arrays, lists and serializable class fields get empty values, nested ones too.</summary>
		internal static void FillDefaults (object obj) { FillDefaults (obj, 0); }
		static void FillDefaults (object obj, int depth)
		{
			if (depth > 7) return;
			foreach (var f in Fields (obj.GetType ()))
			{
				if (IsEngine (f.DeclaringType)) continue;
				var ft = f.FieldType;
				var v = f.GetValue (obj);
				if (v == null)
				{
					if (ft == typeof (string)) v = "";
					else if (ft.IsArray) v = Array.CreateInstance (ft.GetElementType (), 0);
					else if (!ft.IsValueType && !typeof (Object).IsAssignableFrom (ft) && (!IsGameData (ft) || depth < 7)) v = New (ft);
					if (v == null) continue;
					f.SetValue (obj, v);
				}
				if (IsGameData (ft))
				{
					FillDefaults (v, depth + 1);
					if (ft.IsValueType) f.SetValue (obj, v);
				}
			}
		}
		#endregion

		#region copy
		internal static Object Instantiate (Object original)
		{
			if (Object.IsNull (original)) throw new ArgumentException ("The Object you want to instantiate is null.");
			var srcGo = original as GameObject ?? (original is Component ? ((Component)original).m_gameObject : null);
			if (srcGo == null)
			{
				var r = (Object)New (original.GetType ());
				BeforeSerialize (original);
				CopyFields (original, r, null, 0);
				r.name = original.name + "(Clone)";
				var so = r as ScriptableObject;
				if (so != null) { FillDefaults (so); AfterDeserialize (so); Engine.EnableAsset (so); }
				return r;
			}
			var map = new Dictionary<Object, Object> ();
			var pairs = new List<KeyValuePair<Component, Component>> ();
			GameObject clone;
			Engine.suspended++;
			try
			{
				clone = CloneTree (srcGo, null, map, pairs);
				foreach (var p in pairs)
				{
					BeforeSerialize (p.Key);
					CopyFields (p.Key, p.Value, map, 0);
					p.Value.hideFlags = p.Key.hideFlags;
					if (p.Key is Behaviour) ((Behaviour)p.Value).m_enabled = ((Behaviour)p.Key).m_enabled;
					FillDefaults (p.Value);
					AfterDeserialize (p.Value);
				}
				clone.name = srcGo.name + "(Clone)";
			}
			finally { Engine.suspended--; }
			Engine.RefreshTree (clone);
			return map[original];
		}

		static GameObject CloneTree (GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			var go = new GameObject (src.name);
			if (src.m_transform is RectTransform) Engine.MakeRectTransform (go);
			go.m_active = src.m_active;
			go.layer = src.layer;
			go.tag = src.tag;
			go.isStatic = src.isStatic;
			go.hideFlags = src.hideFlags;
			go.m_transform.CopyFrom (src.m_transform);
			go.m_transform.Attach (parent);
			map[src] = go;
			map[src.m_transform] = go.m_transform;
			foreach (var c in src.m_components)
			{
				if (c is Transform || c.m_destroyed) continue;
				var nc = Engine.CreateComponent (go, c.GetType ());
				map[c] = nc;
				pairs.Add (new KeyValuePair<Component, Component> (c, nc));
			}
			foreach (var ch in src.m_transform.m_children)
				CloneTree (ch.m_gameObject, go.m_transform, map, pairs);
			return go;
		}

		static void BeforeSerialize (object o)
		{
			var r = o as ISerializationCallbackReceiver;
			if (r == null || IsEngine (o.GetType ())) return;
			try { r.OnBeforeSerialize (); } catch (Exception e) { Host.RecordException (e); }
		}

		static void AfterDeserialize (object o)
		{
			var r = o as ISerializationCallbackReceiver;
			if (r == null || IsEngine (o.GetType ())) return;
			try { r.OnAfterDeserialize (); } catch (Exception e) { Host.RecordException (e); }
		}

		static void CopyFields (object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			foreach (var f in Fields (src.GetType ()))
				f.SetValue (dst, Copy (f.GetValue (src), map, depth));
		}

		/// <summary>A value as the copy holds it: engine objects inside the copied hierarchy remapped, others
		/// kept; collections and data objects copied deep; delegates (runtime listeners) dropped.</summary>
		static object Copy (object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null || v is Delegate) return null;
			var o = v as Object;
			if (o != null) { Object m; return map != null && map.TryGetValue (o, out m) ? m : o; }
			var t = v.GetType ();
			if (t.IsPrimitive || t.IsEnum || v is string || v is decimal || v is Type || v is MemberInfo) return v;
			if (depth > MaxDepth) return IsEngine (t) ? v : null;
			if (t.IsArray)
			{
				var a = (Array)v;
				var et = t.GetElementType ();
				var r = Array.CreateInstance (et, typeof (Delegate).IsAssignableFrom (et) ? 0 : a.Length);
				for (int i = 0; i < r.Length; i++) r.SetValue (Copy (a.GetValue (i), map, depth + 1), i);
				return r;
			}
			if (v is IList && t.IsGenericType)
			{
				var r = (IList)Activator.CreateInstance (t);
				if (!typeof (Delegate).IsAssignableFrom (t.GetGenericArguments ()[0]))
					foreach (var x in (IList)v) r.Add (Copy (x, map, depth + 1));
				return r;
			}
			if (v is IDictionary)
			{
				var r = (IDictionary)Activator.CreateInstance (t);
				foreach (DictionaryEntry e in (IDictionary)v) r[Copy (e.Key, map, depth + 1)] = Copy (e.Value, map, depth + 1);
				return r;
			}
			if (t.IsGenericType && v is IEnumerable && t.Namespace == "System.Collections.Generic")
				return Activator.CreateInstance (t, v);
			if (!IsEngine (t) && !IsSerializable (t, false)) return v;
			BeforeSerialize (v);
			var c = New (t);
			CopyFields (v, c, map, depth + 1);
			AfterDeserialize (c);
			return c;
		}
		#endregion

		#region json
		/// <summary>Sets an object's fields from a JSON object: the game's serialized fields by name, or the
		/// engine type's fields/properties by name; then defaults and OnAfterDeserialize.</summary>
		internal static void Populate (object obj, JObject j, int depth)
		{
			var t = obj.GetType ();
			// The JSON asset format belongs to this stub and has no Unity counterpart. For engine
			// types that are not Objects, each property name is matched to a field
			// case-insensitively, also under an m_ or _ prefix, and otherwise to a writable
			// property. Names that match nothing are skipped without a warning.
			if (IsEngine (t) && !(obj is Object))
			{
				foreach (var p in j.Properties ())
				{
					if (p.Name.StartsWith ("$")) continue;
					var f = FindField (t, p.Name);
					if (f != null) { f.SetValue (obj, FromJson (p.Value, f.FieldType, depth + 1)); continue; }
					var pr = t.GetProperty (p.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase);
					if (pr != null && pr.CanWrite) pr.SetValue (obj, FromJson (p.Value, pr.PropertyType, depth + 1));
				}
				return;
			}
			var fields = Fields (t);
			foreach (var p in j.Properties ())
			{
				// For game types, only serialized fields are matched, by exact name. An unmatched
				// name gets a warning unless it starts with $, as $type does.
				var f = Array.Find (fields, x => x.Name == p.Name);
				if (f != null) f.SetValue (obj, FromJson (p.Value, f.FieldType, depth + 1));
				else if (!p.Name.StartsWith ("$")) Debug.LogWarning ("Resources: " + t.FullName + " has no serialized field " + p.Name);
			}
			FillDefaults (obj);
			AfterDeserialize (obj);
		}

		static FieldInfo FindField (Type t, string name)
		{
			const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase;
			return t.GetField (name, all) ?? t.GetField ("m_" + name, all) ?? t.GetField ("_" + name, all);
		}

		static object FromJson (JToken tok, Type t, int depth)
		{
			// A null or missing token, or any value nested deeper than 20 levels, becomes the
			// type's default: zero for value types and null otherwise.
			if (tok == null || tok.Type == JTokenType.Null || depth > 20) return t.IsValueType ? Activator.CreateInstance (t) : null;
			// An object reference in the JSON is a Resources path string, resolved through
			// Assets.Load. Any other token, such as an inline object, gives null.
			if (typeof (Object).IsAssignableFrom (t)) return tok.Type == JTokenType.String ? Assets.Load ((string)tok, t) : null;
			if (t == typeof (string)) return (string)tok;
			// An enum may be written as its name, matched case-insensitively, or as its number.
			if (t.IsEnum) return tok.Type == JTokenType.String ? Enum.Parse (t, (string)tok, true) : Enum.ToObject (t, tok.Value<long> ());
			if (t.IsPrimitive) return tok.ToObject (t);
			if (t.IsArray || IsList (t))
			{
				var et = t.IsArray ? t.GetElementType () : t.GetGenericArguments ()[0];
				var items = tok as JArray ?? new JArray ();
				var r = t.IsArray ? (IList)Array.CreateInstance (et, items.Count) : (IList)Activator.CreateInstance (t);
				for (int i = 0; i < items.Count; i++)
				{
					var x = FromJson (items[i], et, depth + 1);
					if (t.IsArray) r[i] = x; else r.Add (x);
				}
				return r;
			}
			var jo = tok as JObject;
			if (jo == null) return tok.ToObject (t);
			// An AnimationCurve is built from its "keys" array through the Keyframe[] constructor.
			// If that constructor is not found, the curve is filled field by field like any other
			// object.
			if (t.Name == "AnimationCurve" && IsEngine (t))
			{
				var keys = FromJson (jo["keys"], typeof (Keyframe[]), depth + 1);
				var ctor = t.GetConstructor (new[] { typeof (Keyframe[]) });
				if (ctor != null) return ctor.Invoke (new[] { keys });
			}
			var obj = New (t);
			Populate (obj, jo, depth);
			return obj;
		}
		#endregion
	}
}

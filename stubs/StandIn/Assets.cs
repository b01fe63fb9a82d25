// Stand-in engine: the Resources asset store. Assets are JSON files under the repository's Resources/
// folder ({"$type": "Full.Type.Name", "<field>": value, ...}) plus objects the host registers at a path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
	internal static class Assets
	{
		static readonly Dictionary<string, Object> s_registered = new Dictionary<string, Object> ();
		static readonly Dictionary<string, Object> s_loaded = new Dictionary<string, Object> ();
		static string s_root;

		internal static void Clear () { s_registered.Clear (); s_loaded.Clear (); s_root = null; }
		/// <summary>
		/// Unity's Resources only holds assets built into the player and has no call that puts an
		/// object at a path. Here a registered object also shadows a JSON file of the same path,
		/// because Load checks registrations first.
		/// </summary>
		internal static void Register (string path, Object obj) { s_registered[Norm (path)] = obj; }
		internal static IEnumerable<Object> All () { return s_registered.Values.Concat (s_loaded.Values).Where (o => !Object.IsNull (o)); }

		static string Norm (string path) { return (path ?? "").Replace ('\\', '/').Trim ('/'); }

		/// <summary>The Resources folder: $UNITY_RESOURCES, else Resources/ beside Game.csproj above the
		/// current directory or the program's directory.</summary>
		static string Root
		{
			get
			{
				if (s_root != null) return s_root;
				var env = Environment.GetEnvironmentVariable ("UNITY_RESOURCES");
				if (!string.IsNullOrEmpty (env)) return s_root = env;
				foreach (var start in new[] { Directory.GetCurrentDirectory (), AppContext.BaseDirectory })
					for (var d = new DirectoryInfo (start); d != null; d = d.Parent)
						if (File.Exists (Path.Combine (d.FullName, "Game.csproj")))
							return s_root = Path.Combine (d.FullName, "Resources");
				return s_root = "";
			}
		}

		internal static Object Load (string path, Type type)
		{
			path = Norm (path);
			Object o;
			if (!s_registered.TryGetValue (path, out o) && !s_loaded.TryGetValue (path, out o)) o = Read (path);
			return !Object.IsNull (o) && type.IsInstanceOfType (o) ? o : null;
		}

		internal static List<Object> LoadAll (string path, Type type)
		{
			var folder = Norm (path);
			var paths = new SortedSet<string> (s_registered.Keys, StringComparer.Ordinal);
			var dir = Path.Combine (Root, folder);
			if (Root != "" && Directory.Exists (dir))
				foreach (var f in Directory.GetFiles (dir, "*.json", SearchOption.AllDirectories))
					paths.Add (Path.GetRelativePath (Root, f).Replace ('\\', '/').Substring (0, Path.GetRelativePath (Root, f).Length - 5));
			var r = new List<Object> ();
			foreach (var p in paths)
				if (folder == "" || p == folder || p.StartsWith (folder + "/"))
				{
					var o = Load (p, type);
					if (o != null) r.Add (o);
				}
			return r;
		}

		static Object Read (string path)
		{
			if (Root == "" || path == "") return null;
			var file = Path.Combine (Root, path + ".json");
			if (!File.Exists (file)) return null;
			var j = JObject.Parse (File.ReadAllText (file));
			var typeName = (string)j["$type"];
			var type = FindType (typeName);
			if (type == null || !typeof (Object).IsAssignableFrom (type))
			{
				Debug.LogError ("Resources: " + path + ": unknown asset type " + typeName);
				return null;
			}
			var obj = (Object)Serializer.New (type);
			obj.name = Path.GetFileName (path);
			s_loaded[path] = obj;
			Serializer.Populate (obj, j, 0);
			var so = obj as ScriptableObject;
			if (so != null) Engine.EnableAsset (so);
			return obj;
		}

		static Type FindType (string name)
		{
			if (string.IsNullOrEmpty (name)) return null;
			var t = Type.GetType (name);
			if (t != null) return t;
			// This engine's own load context first: a peer in a context of its own has its own game types.
			foreach (var a in AssemblyLoadContext.GetLoadContext (typeof (Assets).Assembly).Assemblies.Concat (AppDomain.CurrentDomain.GetAssemblies ()))
				if ((t = a.GetType (name)) != null) return t;
			return null;
		}
	}
}

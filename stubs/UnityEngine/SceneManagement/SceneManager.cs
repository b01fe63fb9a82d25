// Stand-in for UnityEngine.SceneManagement: scenes hold nothing here (the host builds their objects in
// StandIn.Host.sceneLoading); a load takes effect at the next frame, a single load destroys every object
// not kept by DontDestroyOnLoad.
using System.Collections.Generic;
using StandIn;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		internal int m_handle;
		internal string m_name;
		public string name { get { return m_name ?? ""; } }
		public int handle { get { return m_handle; } }
		public bool isLoaded { get { return SceneManager.s_loaded.Contains (this); } }
		public bool IsValid () { return m_handle != 0; }
		public override int GetHashCode () { return m_handle; }
		public override bool Equals (object other) { return other is Scene && ((Scene)other).m_handle == m_handle; }
	}

	public class SceneManager
	{
		internal static readonly List<Scene> s_loaded = new List<Scene> ();
		static readonly List<KeyValuePair<string, LoadSceneMode>> s_pending = new List<KeyValuePair<string, LoadSceneMode>> ();
		static Scene s_active;
		static int s_nextHandle;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene () { return s_active; }
		public static bool SetActiveScene (Scene scene)
		{
			if (!s_loaded.Contains (scene)) return false;
			s_active = scene;
			return true;
		}
		public static void LoadScene (string sceneName) { LoadScene (sceneName, LoadSceneMode.Single); }
		public static void LoadScene (string sceneName, LoadSceneMode mode)
		{
			// Any name is queued and then loaded at the next frame in this stub, unlike Unity,
			// which logs an error and loads nothing for a scene missing from the build settings.
			s_pending.Add (new KeyValuePair<string, LoadSceneMode> (sceneName, mode));
		}

		internal static void Reset ()
		{
			s_loaded.Clear (); s_pending.Clear (); s_active = default (Scene); s_nextHandle = 0; sceneLoaded = null;
		}

		/// <summary>The loads asked for before this frame (loads asked for meanwhile wait for the next).</summary>
		internal static void ApplyPending ()
		{
			var list = s_pending.ToArray ();
			s_pending.Clear ();
			foreach (var p in list) Apply (p.Key, p.Value, null);
		}

		internal static void Apply (string name, LoadSceneMode mode, System.Action populate)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (var go in Engine.gameObjects.ToArray ())
					if (!go.m_destroyed && go.m_transform.m_parent == null && !go.m_dontDestroy && !go.m_asset)
						Engine.DestroyNow (go);
				s_loaded.Clear ();
			}
			var scene = new Scene { m_handle = ++s_nextHandle, m_name = name };
			s_loaded.Add (scene);
			if (mode == LoadSceneMode.Single || !s_active.IsValid ()) s_active = scene;
			if (Host.sceneLoading != null) Host.sceneLoading (name);
			if (populate != null) populate ();
			if (sceneLoaded != null) sceneLoaded (scene, mode);
		}
	}
}

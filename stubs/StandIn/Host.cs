// Stand-in engine: the host's API (the engine's player loop) used by the Player and the tests to start
// the game, run frames and reset the engine state. Game code never calls it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace StandIn
{
	public static class Host
	{
		/// <summary>Set by Application.Quit.</summary>
		public static bool quitRequested;
		/// <summary>Runs when a scene is applied, before sceneLoaded: builds that scene's objects.</summary>
		public static Action<string> sceneLoading;
		/// <summary>Every error, exception and assertion message logged since the last Reset.</summary>
		public static readonly List<string> errors = new List<string> ();
		/// <summary>Exceptions thrown by script messages and coroutines since the last Reset (logged, not rethrown).</summary>
		public static readonly List<Exception> exceptions = new List<Exception> ();

		public static SystemLanguage systemLanguage
		{
			get { return Application.s_systemLanguage; }
			set { Application.s_systemLanguage = value; }
		}

		/// <summary>Destroys every object and clears scenes, time, PlayerPrefs memory, resources and caches.</summary>
		public static void Reset ()
		{
			// Objects that OnDisable/OnDestroy create (a singleton's instance, say) go in a later pass.
			for (int pass = 0; pass < 5 && (Engine.gameObjects.Count > 0 || Engine.scriptables.Count > 0); pass++)
			{
				foreach (var go in Engine.gameObjects.ToArray ())
					if (go.m_transform.m_parent == null) Engine.DestroyNow (go);
				foreach (var so in Engine.scriptables.ToArray ()) Engine.DestroyNow (so);
			}
			Engine.Clear ();
			Coroutines.Clear ();
			SceneManager.Reset ();
			Assets.Clear ();
			Time.Reset ();
			PlayerPrefs.Reset ();
			Application.s_targetFrameRate = -1;
			Application.s_systemLanguage = SystemLanguage.English;
			quitRequested = false;
			sceneLoading = null;
			errors.Clear ();
			exceptions.Clear ();
			Hooks.RaiseReset ();
		}

		/// <summary>BeforeSceneLoad hooks, the first scene (sceneLoading, then populate building its objects),
		/// sceneLoaded, then AfterSceneLoad hooks.</summary>
		public static void Start (string firstScene, Action populate)
		{
			RunInitializeHooks (RuntimeInitializeLoadType.BeforeSceneLoad);
			SceneManager.Apply (firstScene, LoadSceneMode.Single, populate);
			RunInitializeHooks (RuntimeInitializeLoadType.AfterSceneLoad);
		}

		public static void Frames (int n) { for (int i = 0; i < n; i++) Frame (); }

		public static void Frame ()
		{
			Time.Advance ();
			Hooks.RaiseFrameStart ();
			SceneManager.ApplyPending ();
			for (int pass = 0; pass < 10 && RunStarts (); pass++) { }
			Hooks.RaisePhysics ();
			foreach (var c in Engine.Live ())
				if (c.m_live && c.m_started) Messages.Call (c, Messages.Info (c).Update);
			Coroutines.Resume (false);
			foreach (var c in Engine.Live ())
				if (c.m_live && c.m_started) Messages.Call (c, Messages.Info (c).LateUpdate);
			PreCull ();
			foreach (var c in Engine.Live ())
				if (c.m_live) Messages.Call (c, Messages.Info (c).OnGUI);
			Coroutines.Resume (true);
			Engine.FlushDestroys ();
			Hooks.RaiseFrameEnd ();
		}

		/// <summary>Start for enabled components not started yet; true if any ran.</summary>
		static bool RunStarts ()
		{
			bool any = false;
			foreach (var c in Engine.Live ())
				if (c.m_live && !c.m_started)
				{
					c.m_started = true;
					any = true;
					Messages.Call (c, Messages.Info (c).Start);
				}
			return any;
		}

		static Type s_cameraType;
		/// <summary>OnPreCull on the behaviours sharing a GameObject with an enabled Camera.</summary>
		static void PreCull ()
		{
			if (s_cameraType == null) s_cameraType = typeof (Object).Assembly.GetType ("UnityEngine.Camera") ?? typeof (void);
			var done = new HashSet<GameObject> ();
			foreach (var cam in Engine.Live ())
				if (cam.m_live && s_cameraType.IsInstanceOfType (cam) && done.Add (cam.m_gameObject))
					foreach (var c in cam.m_gameObject.m_components.ToArray ())
						if (c.m_live) Messages.Call (c, Messages.Info (c).OnPreCull);
		}

		public static void SendApplicationPause (bool pause) { Broadcast ("OnApplicationPause", pause); }
		public static void SendApplicationFocus (bool focus) { Broadcast ("OnApplicationFocus", focus); }
		static void Broadcast (string message, object arg)
		{
			foreach (var c in Engine.Live ())
				if (c.m_live) Messages.SendTo (c, message, arg);
		}

		/// <summary>A GameObject that is a prefab asset (under parent, another prefab object, if given): its
		/// components get no lifecycle calls and Find does not see it; Instantiate makes live copies.</summary>
		public static GameObject NewPrefab (string name, Transform parent = null)
		{
			var go = new GameObject (name);
			if (parent == null) go.m_asset = true;
			else go.m_transform.SetParent (parent, false);
			return go;
		}

		/// <summary>Puts an object (a prefab, a material...) at a Resources path so Resources.Load finds it.</summary>
		public static void RegisterResource (string path, Object obj) { Assets.Register (path, obj); }

		internal static void RecordLog (LogType type, string text)
		{
			if (type != LogType.Log && type != LogType.Warning) errors.Add (text);
		}
		internal static void RecordException (Exception e)
		{
			exceptions.Add (e);
			Debug.LogException (e);
		}

		static void RunInitializeHooks (RuntimeInitializeLoadType when)
		{
			// The game of this engine's own load context (a peer in a context of its own has its own copy).
			var context = AssemblyLoadContext.GetLoadContext (typeof (Host).Assembly);
			Assembly game = context.Assemblies.FirstOrDefault (a => a.GetName ().Name == "Game");
			if (game == null)
				try { game = context.LoadFromAssemblyName (new AssemblyName ("Game")); } catch (Exception) { return; }
			Type[] types;
			try { types = game.GetTypes (); }
			catch (ReflectionTypeLoadException e) { types = e.Types.Where (t => t != null).ToArray (); }
			var methods = new List<MethodInfo> ();
			foreach (var t in types.OrderBy (t => t.FullName, StringComparer.Ordinal))
				foreach (var m in t.GetMethods (BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute> ();
					if (a != null && a.loadType == when && m.GetParameters ().Length == 0 && !m.ContainsGenericParameters) methods.Add (m);
				}
			foreach (var m in methods) Messages.Call (null, m);
		}
	}
}

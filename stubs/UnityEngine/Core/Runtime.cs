// Stand-in for UnityEngine.Time, Debug, Application and PlayerPrefs: fixed-step deterministic time,
// logging to stdout/stderr, application settings, and preferences kept in memory (and in the JSON
// file named by the environment variable PLAYERPREFS_FILE when set).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using StandIn;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
	public enum StackTraceLogType { None = 0, ScriptOnly = 1, Full = 2 }
	public enum SystemLanguage
	{
		Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
		Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
		Greek = 16, Hebrew = 17, Hungarian = 18, Icelandic = 19, Indonesian = 20, Italian = 21,
		Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28,
		Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35,
		Thai = 36, Turkish = 37, Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41,
		Unknown = 42
	}

	public class Time
	{
		internal static double s_time;
		internal static float s_deltaTime;
		internal static int s_frame;
		public static float time { get { return (float)s_time; } }
		public static float deltaTime { get { return s_deltaTime; } }
		/// <summary>
		/// Returns the simulated time, the same value as time, unlike Unity, where it counts real
		/// seconds since startup.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)s_time; } }
		public static int frameCount { get { return s_frame; } }
		/// <summary>The fixed step of the next frame: one frame at the target frame rate, else 1/60 s.</summary>
		internal static float step { get { return Application.s_targetFrameRate > 0 ? 1f / Application.s_targetFrameRate : 1f / 60f; } }
		internal static void Reset () { s_time = 0; s_deltaTime = step; s_frame = 0; }
		internal static void Advance () { s_deltaTime = step; s_time += s_deltaTime; s_frame++; }
	}

	public class Debug
	{
		public static void Log (object message) { Write (LogType.Log, message); }
		/// <summary>
		/// The context object is ignored here, while Unity uses it to link the message to that
		/// object in the Editor.
		/// </summary>
		public static void Log (object message, Object context) { Write (LogType.Log, message); }
		public static void LogWarning (object message) { Write (LogType.Warning, message); }
		public static void LogWarning (object message, Object context) { Write (LogType.Warning, message); }
		public static void LogError (object message) { Write (LogType.Error, message); }
		public static void LogError (object message, Object context) { Write (LogType.Error, message); }
		public static void LogFormat (string format, params object[] args) { Write (LogType.Log, string.Format (format, args)); }
		public static void LogException (Exception exception) { Write (LogType.Exception, exception); }
		static void Write (LogType type, object message)
		{
			string text = message == null ? "Null" : message.ToString ();
			Host.RecordLog (type, text);
			if (type == LogType.Log) Console.Out.WriteLine (text);
			else Console.Error.WriteLine (type + ": " + text);
		}
	}

	public class Application
	{
		internal static int s_targetFrameRate = -1;
		internal static SystemLanguage s_systemLanguage = SystemLanguage.English;
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get { return s_targetFrameRate; } set { s_targetFrameRate = value; } }
		/// <summary>
		/// Fixed at "1.0" in this stub, while Unity returns the version set in the project's Player
		/// Settings.
		/// </summary>
		public static string version { get { return "1.0"; } }
		public static SystemLanguage systemLanguage { get { return s_systemLanguage; } }
		public static void OpenURL (string url) { Debug.Log ("OpenURL: " + url); }
		/// <summary>
		/// Empty here, while in Unity it sets how much stack trace each log type records.
		/// </summary>
		public static void SetStackTraceLogType (LogType logType, StackTraceLogType stackTraceType) { }
		public static void Quit () { Host.quitRequested = true; }
	}

	public class PlayerPrefs
	{
		static Dictionary<string, object> s_prefs;
		static Dictionary<string, object> prefs
		{
			get
			{
				if (s_prefs != null) return s_prefs;
				s_prefs = new Dictionary<string, object> ();
				var file = Environment.GetEnvironmentVariable ("PLAYERPREFS_FILE");
				if (!string.IsNullOrEmpty (file) && File.Exists (file))
					foreach (var kv in Newtonsoft.Json.Linq.JObject.Parse (File.ReadAllText (file)))
					{
						var v = kv.Value;
						s_prefs[kv.Key] = v.Type == Newtonsoft.Json.Linq.JTokenType.Integer ? (object)v.ToObject<int> ()
							: v.Type == Newtonsoft.Json.Linq.JTokenType.Float ? (object)v.ToObject<float> () : v.ToString ();
					}
				return s_prefs;
			}
		}
		internal static void Reset () { s_prefs = null; }

		static T Get<T> (string key, T defaultValue)
		{
			object v;
			return prefs.TryGetValue (key, out v) && v is T ? (T)v : defaultValue;
		}
		/// <summary>
		/// Writes the file on every change when PLAYERPREFS_FILE is set, whereas Unity keeps
		/// changes in memory until Save is called or the application quits.
		/// </summary>
		static void Set (string key, object value) { prefs[key] = value; Save (); }

		public static int GetInt (string key) { return Get (key, 0); }
		public static int GetInt (string key, int defaultValue) { return Get (key, defaultValue); }
		public static float GetFloat (string key) { return Get (key, 0f); }
		public static float GetFloat (string key, float defaultValue) { return Get (key, defaultValue); }
		public static string GetString (string key) { return Get (key, ""); }
		public static string GetString (string key, string defaultValue) { return Get (key, defaultValue); }
		public static void SetInt (string key, int value) { Set (key, value); }
		public static void SetFloat (string key, float value) { Set (key, value); }
		public static void SetString (string key, string value) { Set (key, value); }
		public static bool HasKey (string key) { return prefs.ContainsKey (key); }
		public static void DeleteKey (string key) { prefs.Remove (key); Save (); }
		public static void DeleteAll () { prefs.Clear (); Save (); }
		public static void Save ()
		{
			var file = Environment.GetEnvironmentVariable ("PLAYERPREFS_FILE");
			if (string.IsNullOrEmpty (file) || s_prefs == null) return;
			File.WriteAllText (file, JsonConvert.SerializeObject (s_prefs, Formatting.Indented));
		}
	}
}

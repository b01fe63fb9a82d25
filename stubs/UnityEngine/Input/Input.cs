// Stand-in for the engine's input: keys, mouse, axes and touches as the host or a test sets them
// through StandIn.HostInput. Down/Up edges are computed once per frame, at the frame's start.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { Escape = 27, M = 109, W = 119, LeftShift = 304 }

	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public TouchPhase phase { get; set; }
		public Vector2 position { get; set; }
	}

	public class Input
	{
		public static Vector3 mousePosition { get { return StandIn.HostInput.mousePosition; } }
		public static Vector2 mouseScrollDelta { get { return StandIn.HostInput.mouseScrollDelta; } }
		public static Touch[] touches { get { return (Touch[])StandIn.HostInput.touches.Clone (); } }
		public static int touchCount { get { return StandIn.HostInput.touches.Length; } }

		public static float GetAxis (string axisName)
		{
			float value;
			return StandIn.HostInput.axes.TryGetValue (axisName, out value) ? value : 0f;
		}

		public static bool GetKey (KeyCode key) { return StandIn.HostInput.keys.held.Contains (key); }
		public static bool GetKeyDown (KeyCode key) { return StandIn.HostInput.keys.down.Contains (key); }
		public static bool GetKeyUp (KeyCode key) { return StandIn.HostInput.keys.up.Contains (key); }
		public static bool GetMouseButton (int button) { return StandIn.HostInput.mouse.held.Contains (button); }
		public static bool GetMouseButtonDown (int button) { return StandIn.HostInput.mouse.down.Contains (button); }
		public static bool GetMouseButtonUp (int button) { return StandIn.HostInput.mouse.up.Contains (button); }
	}
}

namespace StandIn
{
	using UnityEngine;

	/// <summary>The input the host or a test gives the engine stand-in (Input, EventSystem pointer checks).</summary>
	public static class HostInput
	{
		internal class Buttons<T>
		{
			public readonly HashSet<T> held = new HashSet<T> (), down = new HashSet<T> (), up = new HashSet<T> ();
			readonly HashSet<T> _previous = new HashSet<T> ();

			public void Set (T button, bool isHeld) { if (isHeld) held.Add (button); else held.Remove (button); }

			public void Step ()
			{
				down.Clear (); up.Clear ();
				foreach (var b in held) if (!_previous.Contains (b)) down.Add (b);
				foreach (var b in _previous) if (!held.Contains (b)) up.Add (b);
				_previous.Clear (); _previous.UnionWith (held);
			}

			public void Clear () { held.Clear (); down.Clear (); up.Clear (); _previous.Clear (); }
		}

		internal static readonly Buttons<KeyCode> keys = new Buttons<KeyCode> ();
		internal static readonly Buttons<int> mouse = new Buttons<int> ();
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float> ();
		static readonly HashSet<int> _pointersOverUI = new HashSet<int> ();
		internal static Vector3 mousePosition;
		internal static Vector2 mouseScrollDelta;
		internal static Touch[] touches = new Touch[0];

		static HostInput ()
		{
			Hooks.frameStart += () => { keys.Step (); mouse.Step (); };
			Hooks.reset += () =>
			{
				keys.Clear (); mouse.Clear (); axes.Clear (); _pointersOverUI.Clear ();
				mousePosition = Vector3.zero; mouseScrollDelta = Vector2.zero; touches = new Touch[0];
			};
		}

		/// <summary>Holds or releases a key; GetKeyDown/Up see the change during the next frame.</summary>
		public static void SetKey (KeyCode key, bool held) { keys.Set (key, held); }
		/// <summary>Holds or releases mouse button 0, 1 or 2; GetMouseButtonDown/Up see the change during the next frame.</summary>
		public static void SetMouseButton (int button, bool held) { mouse.Set (button, held); }
		public static void SetMousePosition (Vector3 position) { mousePosition = position; }
		public static void SetMouseScrollDelta (Vector2 delta) { mouseScrollDelta = delta; }
		/// <summary>The touches Input.touches reports from now on (none: pass nothing).</summary>
		public static void SetTouches (params Touch[] current) { touches = current ?? new Touch[0]; }
		public static void SetAxis (string axisName, float value) { axes[axisName] = value; }
		/// <summary>Whether EventSystem.IsPointerOverGameObject(pointerId) answers true.</summary>
		public static void SetPointerOverUI (int pointerId, bool over) { if (over) _pointersOverUI.Add (pointerId); else _pointersOverUI.Remove (pointerId); }

		internal static bool IsPointerOverUI (int pointerId) { return _pointersOverUI.Contains (pointerId); }
	}
}

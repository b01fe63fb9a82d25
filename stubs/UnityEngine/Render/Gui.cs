// Stand-in for the engine's immediate-mode GUI, gizmos, canvases and UI vertices: settings are held,
// nothing is drawn, and no immediate-mode button is ever pressed.
namespace UnityEngine
{
	public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }

	public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

	public class GUIStyleState
	{
		public Color textColor { get; set; }
	}

	public sealed class GUIStyle
	{
		public GUIStyle () { normal = new GUIStyleState (); }
		public GUIStyle (GUIStyle other)
		{
			normal = new GUIStyleState { textColor = other.normal.textColor };
			fontSize = other.fontSize;
			alignment = other.alignment;
		}

		public GUIStyleState normal { get; private set; }
		public int fontSize { get; set; }
		public TextAnchor alignment { get; set; }
	}

	public sealed class GUISkin : ScriptableObject
	{
		GUIStyle _button;

		public GUIStyle button { get { return _button ?? (_button = new GUIStyle ()); } }
	}

	public class GUI
	{
		static GUISkin _skin;

		public static GUISkin skin { get { return _skin != null ? _skin : (_skin = ScriptableObject.CreateInstance<GUISkin> ()); } }

		/// <summary>
		/// Always false in this stub, which draws nothing, unlike Unity, whose GUI.Button draws the
		/// button and returns true when it is clicked.
		/// </summary>
		public static bool Button (Rect position, string text, GUIStyle style) { return false; }
	}

	public sealed class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		/// <summary>
		/// These gizmo draw calls are empty here, while Unity draws the shapes in the Scene view.
		/// </summary>
		public static void DrawLine (Vector3 from, Vector3 to) { }
		public static void DrawSphere (Vector3 center, float radius) { }
		public static void DrawWireCube (Vector3 center, Vector3 size) { }
		public static void DrawWireSphere (Vector3 center, float radius) { }
	}

	public sealed class Canvas : Behaviour { }

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
	}

	public struct UIVertex
	{
		public Vector3 position;
	}
}

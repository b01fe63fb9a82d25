// Stand-in for the engine's script attributes, serialization callback interface, enums and yield
// instructions. Only RequireComponent and RuntimeInitializeOnLoadMethod change behaviour here.
using System;

namespace UnityEngine
{
	[AttributeUsage (AttributeTargets.Class, AllowMultiple = false)]
	public sealed class AddComponentMenu : Attribute
	{
		/// <summary>
		/// Both constructors ignore their arguments and keep neither the menu path nor the order,
		/// unlike Unity's attribute, which exposes them.
		/// </summary>
		public AddComponentMenu (string menuName) { }
		public AddComponentMenu (string menuName, int order) { }
	}

	[AttributeUsage (AttributeTargets.Class, Inherited = false)]
	public sealed class CreateAssetMenuAttribute : Attribute
	{
		public string menuName { get; set; }
		public string fileName { get; set; }
		public int order { get; set; }
	}

	[AttributeUsage (AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public abstract class PropertyAttribute : Attribute
	{
		protected PropertyAttribute () { }
	}

	[AttributeUsage (AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
	public class HeaderAttribute : PropertyAttribute
	{
		public readonly string header;
		public HeaderAttribute (string header) { this.header = header; }
	}

	[AttributeUsage (AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
	public class SpaceAttribute : PropertyAttribute
	{
		public SpaceAttribute () { }
		/// <summary>
		/// The height is dropped here, unlike Unity, which stores it in the attribute's height
		/// field.
		/// </summary>
		public SpaceAttribute (float height) { }
	}

	[AttributeUsage (AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public sealed class RangeAttribute : PropertyAttribute
	{
		public readonly float min, max;
		public RangeAttribute (float min, float max) { this.min = min; this.max = max; }
	}

	[AttributeUsage (AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public class TextAreaAttribute : PropertyAttribute
	{
		public TextAreaAttribute () { }
		/// <summary>
		/// The line counts are dropped here, unlike Unity's TextAreaAttribute, which keeps them as
		/// minLines and maxLines.
		/// </summary>
		public TextAreaAttribute (int minLines, int maxLines) { }
	}

	[AttributeUsage (AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
	public class TooltipAttribute : PropertyAttribute
	{
		public readonly string tooltip;
		public TooltipAttribute (string tooltip) { this.tooltip = tooltip; }
	}

	[AttributeUsage (AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage (AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage (AttributeTargets.Class, Inherited = true)]
	public sealed class SelectionBaseAttribute : Attribute { }

	[AttributeUsage (AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent (Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent (Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
		public RequireComponent (Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
	}

	public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1 }

	[AttributeUsage (AttributeTargets.Method, AllowMultiple = false)]
	public class RuntimeInitializeOnLoadMethodAttribute : Attribute
	{
		public RuntimeInitializeLoadType loadType { get; private set; }
		public RuntimeInitializeOnLoadMethodAttribute () { loadType = RuntimeInitializeLoadType.AfterSceneLoad; }
		public RuntimeInitializeOnLoadMethodAttribute (RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
	}

	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize ();
		void OnAfterDeserialize ();
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public class YieldInstruction { }

	/// <summary>A running coroutine; StandIn.Coroutines steps it.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal System.Collections.IEnumerator root;
		internal readonly System.Collections.Generic.List<System.Collections.IEnumerator> stack = new System.Collections.Generic.List<System.Collections.IEnumerator> ();
		internal bool done, endOfFrame;
		internal int resumeFrame;
		internal double resumeTime;
		internal Coroutine waitingOn;
		internal Coroutine () { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds (float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
}

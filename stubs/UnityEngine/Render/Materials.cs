// Stand-in for the engine's shaders, materials, property blocks, textures and sprites: they hold the
// values set on them by property name (or the id Shader.PropertyToID gives that name) so they can be
// read back; nothing is drawn. A material's values are copied on write, so a copy made from another
// material never shares later changes with its original.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }

	public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
}

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, int> _ids = new Dictionary<string, int> ();
		static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader> ();

		/// <summary>The shader of that name: the same object each time while it lives.</summary>
		public static Shader Find (string name)
		{
			Shader shader;
			// Any name yields a shader in this stub, unlike Unity, whose Shader.Find returns null
			// when no shader of that name is available.
			if (!_shaders.TryGetValue (name, out shader) || shader == null)
				_shaders[name] = shader = new Shader { name = name };
			return shader;
		}

		/// <summary>A stable id per property name.</summary>
		public static int PropertyToID (string name)
		{
			int id;
			if (!_ids.TryGetValue (name, out id)) _ids[name] = id = _ids.Count + 1;
			return id;
		}

		/// <summary>
		/// Empty here, while Unity loads every shader at this call.
		/// </summary>
		public static void WarmupAllShaders () { }
	}

	public class Material : Object
	{
		Dictionary<int, object> _values = new Dictionary<int, object> ();

		public Material (Shader shader) { this.shader = shader; }
		public Material (Material source)
		{
			shader = source.shader;
			name = source.name;
			_values = source._values;
		}

		public Shader shader { get; set; }

		public Texture mainTexture { get { return Get<Texture> ("_MainTex"); } set { Set ("_MainTex", value); } }
		public Vector2 mainTextureScale
		{
			get { Vector4 st = MainTexST; return new Vector2 (st.x, st.y); }
			set { Vector4 st = MainTexST; Set ("_MainTex_ST", new Vector4 (value.x, value.y, st.z, st.w)); }
		}
		public Vector2 mainTextureOffset
		{
			get { Vector4 st = MainTexST; return new Vector2 (st.z, st.w); }
			set { Vector4 st = MainTexST; Set ("_MainTex_ST", new Vector4 (st.x, st.y, value.x, value.y)); }
		}
		Vector4 MainTexST { get { return TextureST ("_MainTex"); } }
		Vector4 TextureST (string name) { object st; return _values.TryGetValue (Shader.PropertyToID (name + "_ST"), out st) ? (Vector4)st : new Vector4 (1f, 1f, 0f, 0f); }
		public Vector2 GetTextureScale (string name) { Vector4 st = TextureST (name); return new Vector2 (st.x, st.y); }

		public float GetFloat (string name) { return Get<float> (name); }
		public Color GetColor (string name) { return Get<Color> (name); }
		public void SetFloat (string name, float value) { Set (name, value); }
		public void SetColor (string name, Color value) { Set (name, value); }

		T Get<T> (string name) { object value; return _values.TryGetValue (Shader.PropertyToID (name), out value) ? (T)value : default (T); }
		void Set (string name, object value) { _values = new Dictionary<int, object> (_values) { [Shader.PropertyToID (name)] = value }; }
	}

	public sealed class MaterialPropertyBlock
	{
		internal readonly Dictionary<int, object> values = new Dictionary<int, object> ();

		public void Clear () { values.Clear (); }

		public void SetFloat (string name, float value) { values[Shader.PropertyToID (name)] = value; }
		public void SetFloat (int nameID, float value) { values[nameID] = value; }
		public void SetColor (string name, Color value) { values[Shader.PropertyToID (name)] = value; }
		public void SetColor (int nameID, Color value) { values[nameID] = value; }
		public void SetVector (string name, Vector4 value) { values[Shader.PropertyToID (name)] = value; }
		public void SetVector (int nameID, Vector4 value) { values[nameID] = value; }
		public void SetMatrix (int nameID, Matrix4x4 value) { values[nameID] = value; }
		public void SetTexture (string name, Texture value) { values[Shader.PropertyToID (name)] = value; }

		public float GetFloat (string name) { return Get<float> (Shader.PropertyToID (name)); }
		public float GetFloat (int nameID) { return Get<float> (nameID); }
		public Color GetColor (string name) { return Get<Color> (Shader.PropertyToID (name)); }
		public Color GetColor (int nameID) { return Get<Color> (nameID); }
		public Vector4 GetVector (string name) { return Get<Vector4> (Shader.PropertyToID (name)); }
		public Vector4 GetVector (int nameID) { return Get<Vector4> (nameID); }
		public Matrix4x4 GetMatrix (int nameID) { return Get<Matrix4x4> (nameID); }
		public Texture GetTexture (string name) { return Get<Texture> (Shader.PropertyToID (name)); }

		T Get<T> (int nameID) { object value; return values.TryGetValue (nameID, out value) ? (T)value : default (T); }
	}

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		public Texture2D (int width, int height) { this.width = width; this.height = height; }
	}

	/// <summary>A blank sprite: its name and rect only.</summary>
	public sealed class Sprite : Object
	{
		/// <summary>
		/// Settable in this stub, unlike Unity, where Sprite.rect is read-only.
		/// </summary>
		public Rect rect { get; set; }
	}
}

// Stand-in for the engine's renderers, particle systems and text meshes: they hold what is set on them
// (materials, property blocks per material slot, shadow settings, play state); nothing is drawn or
// emitted. Renderer.bounds is the world box of the object's MeshFilter mesh. Property blocks and play
// state are runtime state: a copy made by Instantiate starts without them.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material[] _materials = new Material[0];
		[System.NonSerialized] bool _materialIsOwnCopy;
		[System.NonSerialized] Dictionary<int, Dictionary<int, object>> _blocks = new Dictionary<int, Dictionary<int, object>> ();

		public bool enabled { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

		public Material sharedMaterial
		{
			get { return _materials.Length > 0 ? _materials[0] : null; }
			set
			{
				if (_materials.Length == 0) _materials = new Material[1];
				_materials[0] = value;
				_materialIsOwnCopy = false;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])_materials.Clone (); }
			set { _materials = value == null ? new Material[0] : (Material[])value.Clone (); _materialIsOwnCopy = false; }
		}

		/// <summary>This renderer's own copy of its first material, made at the first read, as the engine does.</summary>
		public Material material
		{
			get
			{
				if (!_materialIsOwnCopy && sharedMaterial != null)
				{
					sharedMaterial = new Material (sharedMaterial);
					_materialIsOwnCopy = true;
				}
				return sharedMaterial;
			}
		}

		public Bounds bounds
		{
			get
			{
				var filter = GetComponent<MeshFilter> ();
				if (filter == null || filter.sharedMesh == null) return new Bounds (transform.position, Vector3.zero);
				Bounds local = filter.sharedMesh.bounds;
				Matrix4x4 toWorld = transform.localToWorldMatrix;
				Vector3 min = Vector3.zero, max = Vector3.zero;
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = toWorld.MultiplyPoint (new Vector3 ((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z));
					min = i == 0 ? corner : Vector3.Min (min, corner);
					max = i == 0 ? corner : Vector3.Max (max, corner);
				}
				return new Bounds ((min + max) * 0.5f, max - min);
			}
		}

		public void GetPropertyBlock (MaterialPropertyBlock properties) { GetPropertyBlock (properties, -1); }
		public void SetPropertyBlock (MaterialPropertyBlock properties) { SetPropertyBlock (properties, -1); }

		/// <summary>Fills the block with the values last set on this material slot (-1: the whole renderer).</summary>
		public void GetPropertyBlock (MaterialPropertyBlock properties, int materialIndex)
		{
			properties.Clear ();
			Dictionary<int, object> values;
			if (_blocks.TryGetValue (materialIndex, out values)) foreach (var v in values) properties.values[v.Key] = v.Value;
		}

		public void SetPropertyBlock (MaterialPropertyBlock properties, int materialIndex)
		{
			_blocks[materialIndex] = new Dictionary<int, object> (properties.values);
		}
	}

	public class MeshRenderer : Renderer { }

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
	}

	public sealed class TrailRenderer : Renderer
	{
		public void Clear () { }
	}

	public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

	/// <summary>Plays from Play until Stop (with its child systems unless told otherwise).</summary>
	public sealed class ParticleSystem : Component
	{
		public struct MainModule
		{
			readonly ParticleSystem _system;
			internal MainModule (ParticleSystem system) { _system = system; }

			public float duration { get { return _system._duration; } set { _system._duration = value; } }
		}

		float _duration = 5f;
		[System.NonSerialized] bool _playing;

		public bool isPlaying { get { return _playing; } }
		public MainModule main { get { return new MainModule (this); } }

		public void Play () { Play (true); }
		public void Play (bool withChildren) { foreach (var s in Systems (withChildren)) s._playing = true; }
		public void Stop () { Stop (true); }
		public void Stop (bool withChildren) { Stop (withChildren, ParticleSystemStopBehavior.StopEmitting); }
		public void Stop (bool withChildren, ParticleSystemStopBehavior stopBehavior) { foreach (var s in Systems (withChildren)) s._playing = false; }

		ParticleSystem[] Systems (bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem> () : new[] { this }; }
	}

	public sealed class TextMesh : Component
	{
		public string text { get; set; }
	}
}

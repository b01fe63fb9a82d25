/*
 * Pooled tank model that gives each instance its own copies of its materials, fills material-less
 * renderers with a skin, and swaps materials for damage, heal and explosion effects. Awake clones
 * every distinct assigned material and records each renderer's default. Initialize applies a
 * cloned skin and resets weapons; the tank overload also parents the model. After an effect,
 * TemporarySwapMaterial restores the skin or defaults. Explode detaches the model and returns it
 * to the recycler after ten seconds, and OnDeactivate restores defaults and destroys the skin
 * copy. LoadTankAvatars must run before GetAvatar.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Utilities.Recycling;

namespace Game.TankComponents.Avatar
{
	public class Tank : RecycleableMonoBehaviour<Tank>
	{	
		/// <summary>
		/// Hides the inherited property and is set once in Awake.
		/// </summary>
		public new Transform transform { get; protected set; }
		public TankMovement movement { get; protected set; }
		
		[Header("Basic Settings")]
		public Transform[] turretTransforms;
		public Weapon[] weapons;
		
		[Space]
		[Header("Collision Settings")]
		public float colliderRadius = 0.85f;
		
		// Misc.
		public bool invisible { set { gameObject.SetActive(!value); } }
		protected MeshRenderer[] _renderers;
		/// <summary>
		/// Renderers whose prefab material is null; SetSkin fills exactly these slots.
		/// </summary>
		protected List<Renderer> _skinRenderers;
		/// <summary>
		/// Indexed like _renderers; a null entry marks a skin slot for RefreshRendererMaterials.
		/// </summary>
		protected Material[] _defaultMaterials;
		/// <summary>
		/// Instance-owned clones of each distinct prefab material, destroyed in OnDestroy; team
		/// color and outline settings go to these.
		/// </summary>
		protected List<Material> _extraMaterials;
		protected Material _skinMaterial;
		/// <summary>
		/// Last layer written to renderer objects, so layers are rewritten only on change.
		/// </summary>
		protected int _renderingLayer;
		
		// Statics.
		private class Statics
		{	
			public RecycleableMonoBehaviourLoader<Tank> tankAvatarLoader;
			
			public Statics()
			{
				tankAvatarLoader = new RecycleableMonoBehaviourLoader<Tank>("");
			}
		}
		static private Statics _statics;
		
		protected void Awake()
		{
			this.transform = GetComponent<Transform>();
			movement = GetComponent<TankMovement>();
			
			// Skin slots must be found before the cloning below replaces their neighbours'
			// materials.
			_renderers = GetComponentsInChildren<MeshRenderer>();
			_skinRenderers = new List<Renderer>(_renderers.Length);
			for(int i = 0; i < _renderers.Length; ++i)
				if(_renderers[i].sharedMaterial == null)
					_skinRenderers.Add(_renderers[i]);
			
			for(int i = 0; i < weapons.Length; ++i)
				weapons[i].CreateMuzzleFlash(transform);
			
			// Deduplicates, so renderers using materials A, A, B end up with two clones, not
			// three.
			_extraMaterials = new List<Material>();
			for(int i = 0; i < _renderers.Length; ++i)
			{
				Material rendererMaterial = _renderers[i].sharedMaterial;
				if(rendererMaterial != null && !_extraMaterials.Contains(rendererMaterial))
					_extraMaterials.Add(rendererMaterial);
			}
			
			// Each clone replaces its original on every renderer using it, so edits never reach
			// the prefab's shared assets.
			for(int i = 0; i < _extraMaterials.Count; ++i)
			{
				Material newMat = Instantiate(_extraMaterials[i]);
				for(int a = 0; a < _renderers.Length; ++a)
					if(_renderers[a].sharedMaterial == _extraMaterials[i])
						_renderers[a].sharedMaterial = newMat;
				_extraMaterials[i] = newMat;
			}
			
			// Taken after cloning, so defaults point at the clones and skin slots stay null.
			_defaultMaterials = new Material[_renderers.Length];
			for(int i = 0; i < _defaultMaterials.Length; ++i)
				_defaultMaterials[i] = _renderers[i].sharedMaterial;
			
			_renderingLayer = 0;	
		}
		
		protected void OnDestroy()
		{
			for(int i = 0; i < _extraMaterials.Count; ++i)
				Destroy(_extraMaterials[i]);
		}
		
		/// <summary>
		/// Skin slots return to null here; Initialize makes a fresh skin clone on reuse.
		/// </summary>
		public override void OnDeactivate()
		{
			base.OnDeactivate();
			
			for(int i = 0; i < _renderers.Length; ++i)
				_renderers[i].sharedMaterial = _defaultMaterials[i];
			
			if(_skinMaterial != null)
			{
				Destroy(_skinMaterial);
				_skinMaterial = null;
			}
		}
		
		public void Initialize(Game.TankComponents.Tank tank, Material skin)
		{
			// A null parent is what Damage, Heal and Explode treat as already exploded.
			transform.parent = tank.transform;
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			
			if(skin != null)
			{
				if(_skinMaterial != null)
					Destroy(_skinMaterial);
				_skinMaterial = Instantiate(skin);
				SetSkin(_skinMaterial);
			}
				
			// Movement drives the gameplay tank's transform, not the model's; zeroing velocity
			// clears motion left from a previous use.
			movement.transform = tank.transform;
			movement.stats = tank.stats;
			movement.velocity = Vector2.zero;
			
			for(int i = 0; i < weapons.Length; ++i)
				weapons[i].Reset();
		}
		
		/// <summary>
		/// Binds no parent or movement, so Damage, Heal and Explode return early for this model.
		/// </summary>
		public void Initialize(Material skin)
		{
			if(skin != null)
			{
				if(_skinMaterial != null)
					Destroy(_skinMaterial);
				_skinMaterial = Instantiate(skin);
				SetSkin(_skinMaterial);
			}
			
			for(int i = 0; i < weapons.Length; ++i)
				weapons[i].Reset();
		}
		
		public void Damage(Material material, float duration)
		{
			if(transform.parent == null)
				return;
			
			// Cancels a pending swap so its restore cannot cut the new effect short.
			StopAllCoroutines();
			if(gameObject.activeSelf && gameObject.activeInHierarchy)
				StartCoroutine(TemporarySwapMaterial(material, duration));
		}
		
		public void Heal(Material material, float duration)
		{
			if(transform.parent == null)
				return;
			
			StopAllCoroutines();
			if(gameObject.activeSelf && gameObject.activeInHierarchy)
				StartCoroutine(TemporarySwapMaterial(material, duration));
		}
		
		public void Explode(Material material)
		{
			if(transform.parent == null)
				return;
			
			StopAllCoroutines();
			// Detaching keeps the wreck in place while the gameplay tank moves on.
			transform.parent = null;
			for(int i = 0; i < _renderers.Length; ++i)
				_renderers[i].sharedMaterial = material;
			for(int i = 0; i < weapons.Length; ++i)
				weapons[i].Reset();
			// Reactivated so the coroutine can start even if invisible had hidden the model.
			if(!gameObject.activeSelf)
				gameObject.SetActive(true);
			
			StartCoroutine(DelayedDeactivate());
		}
		
		public void OnTeamCameraBeginRender(bool teammate, bool ui)
		{
			Color teamColor;
			CompareFunction teamCompareFunction;
			
			// The CompareFunction is passed to the shader as its integer value.
			if(teammate)
			{
				teamColor = TankPlayerTeam.teammateColor;
				teamCompareFunction = CompareFunction.Always;
			}
			else
			{
				teamColor = TankPlayerTeam.enemyColor;
				teamCompareFunction = CompareFunction.LessEqual;
			}
			
			if(_skinMaterial != null)
			{
				_skinMaterial.SetColor("_Color", teamColor);
				_skinMaterial.SetFloat("_OutlineZTest", (int)teamCompareFunction);
			}
			
			for(int i = 0; i < _extraMaterials.Count; ++i)
			{
				_extraMaterials[i].SetColor("_Color", teamColor);
				_extraMaterials[i].SetFloat("_OutlineZTest", (int)teamCompareFunction);
			}
			
			// The _renderingLayer cache keeps this from touching every renderer on every render.
			int layer = ui ? 5 : 0;
			if(layer != _renderingLayer)
			{
				_renderingLayer = layer;
				for(int i = 0; i < _renderers.Length; ++i)
					_renderers[i].gameObject.layer = _renderingLayer;
			}
		}
		
		public void SetOutlineColor(Color color)
		{
			_skinMaterial.SetColor("_Color", color);
			for(int i = 0; i < _extraMaterials.Count; ++i)
				_extraMaterials[i].SetColor("_Color", color);
		}
		
		public void SetOutlineWidth(float width)
		{
			_skinMaterial.SetFloat("_OutlineWidth", width);
			for(int i = 0; i < _extraMaterials.Count; ++i)
				_extraMaterials[i].SetFloat("_OutlineWidth", width);
		}
		
		protected void SetSkin(Material skin)
		{
			for(int i = 0; i < _skinRenderers.Count; ++i)
				_skinRenderers[i].sharedMaterial = skin;
		}
		
		protected void RefreshRendererMaterials()
		{
			for(int i = 0; i < _renderers.Length; ++i)
			{
				// Skin slots get the current skin, which may itself be null.
				if(_defaultMaterials[i] == null)
					_renderers[i].sharedMaterial = _skinMaterial;
				else
					_renderers[i].sharedMaterial = _defaultMaterials[i];
			}			
		}
		
		protected IEnumerator TemporarySwapMaterial(Material material, float duration)
		{
			// Covers skin slots too until duration seconds pass.
			for(int i = 0; i < _renderers.Length; ++i)
				_renderers[i].sharedMaterial = material;
				
			yield return new WaitForSeconds(duration);
			RefreshRendererMaterials();
		}
		
		protected IEnumerator DelayedDeactivate()
		{
			yield return new WaitForSeconds(10f);
			recycler.DeactivateObject(this);
		}
		
		protected virtual void OnDrawGizmos()
		{
			Gizmos.matrix = GetComponent<Transform>().localToWorldMatrix;
			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(Vector3.zero, colliderRadius);
		}
		
		/*	Static methods.	*/
		static public void LoadTankAvatars()
		{
			// GetAvatar reads _statics without a check.
			_statics = new Statics();
		}
		static public void UnloadTankAvatars()
		{
			_statics = null;
		}
		static public Tank GetAvatar(Tank avatarPrefab)
		{
			return _statics.tankAvatarLoader.GetObject(avatarPrefab);
		}
	}
}

/*
 * Pooled ability object that a tank's ability manager instantiates and drives. Its TankAbilityNode
 * components register in Awake and are sorted by order. Use fans out to every node, as does each
 * Tick and each tank added to or removed from the provider. The provider tracks which tanks the
 * ability affects. When the pool deactivates the ability, the nodes are told to stop, the provider
 * is cleared and the object is unparented. A static loader keeps the pool per prefab and must be
 * created with LoadTankAbilities first.
 */
using System.Collections.Generic;
using UnityEngine;

using Utilities.Recycling;

namespace Game.TankComponents
{
	public class TankAbility : RecycleableMonoBehaviour<TankAbility>, ITankAbilityTankProviderUpdateListener, ILocalizedObject
	{
		[Header("General Settings")]
		public int cost							= 0;
		public float duration					= 0f;
		
		[Header("Display Settings")]
		[Space]
		public Sprite icon;
		public string displayName;
		[TextArea] new public string description;
		
		
		public Tank tank																			{ get; protected set; }
		public TankPlayer.TankPlayerReference player											{ get; protected set; }
		public TankAbilityTankProvider tankProvider												{ get; protected set; }
		public float remainingUseTime															{ get; protected set; }
		/// <summary>
		/// Elapsed time is derived from the remaining time set by Tick. With duration 4 and 1
		/// second remaining, useTime is 3 and normalizedUseTime is 0.75.
		/// </summary>
		public float useTime																	{ get { return duration - remainingUseTime; } }
		public float normalizedUseTime															{ get { return useTime / duration; } }
		public float normalizedRemainingUseTime													{ get { return remainingUseTime / duration; } }
		new public Transform transform															{ get; protected set; }
		
		/// <summary>
		/// Looks up the key made from the object name plus "_Description". If the lookup returns
		/// null or empty, it falls back to the serialized description.
		/// </summary>
		public string localizedDescription														
		{ 
			get
			{
				var localization = Localization.instance;
				string key = name + "_Description";
				string result = localization[key];
				if (string.IsNullOrEmpty(result))
					return description;
				else 
					return result;
			}
		}

		/// <summary>
		/// Filled by each node's Awake through AddAbilityNode, and sorted by the nodes' order
		/// values.
		/// </summary>
		protected List<TankAbilityNode> _nodes													= new List<TankAbilityNode>();
		
		
		
		protected void Awake()
		{
			tankProvider = GetComponent<TankAbilityTankProvider>();
			transform = GetComponent<Transform>();
		}
		
		
		protected void Start()
		{
			// Sorting sets the order in which nodes get every callback. Lower order values run
			// first.
			_nodes.Sort();
		}
		
		
		/// <summary>
		/// Nodes are stopped before the provider is cleared, so nodes that walk the tank list, such
		/// as timed buffs, can still see the tanks they changed.
		/// </summary>
		public override void OnDeactivate()
		{
			base.OnDeactivate();
			
			for(int i = 0; i < _nodes.Count; ++i)
				_nodes[i].OnStopped();
			
			tankProvider.Clear();
			
			transform.SetParent(null);
		}
		
		
		public void AddAbilityNode(TankAbilityNode node)
		{
			_nodes.Add(node);
		}
		
		
		public virtual void Use(Tank tank, TankPlayer.TankPlayerReference player)
		{
			this.tank = tank;
			this.player = player;
			
			// The provider is initialized before the nodes run OnUsed, because nodes read its tank
			// list there.
			tankProvider.Initialize();
			
			// Sorted here as well, since Use can run before Start on a freshly pooled ability.
			_nodes.Sort();
			
			for(int i = 0; i < _nodes.Count; ++i)
				_nodes[i].OnUsed();
		}
		
		
		public void Tick(float remainingUseTime)
		{
			// The world rotation is reset on every tick, so the ability does not turn with its
			// parent tank.
			transform.rotation = Quaternion.identity;
			
			// The remaining time is stored before the provider and node updates, so nodes that
			// read the normalized times see this tick's value.
			this.remainingUseTime = remainingUseTime;
			tankProvider.UpdatePlayers(this);
			
			for (int i = 0; i < _nodes.Count; ++i) 
				_nodes [i].OnTicked();
		}
		
		
		public void OnTankAddedToList(Tank tank)
		{
			for(int i = 0; i < _nodes.Count; ++i)
				_nodes[i].OnTankAdded(tank);
		}


		public void OnTankRemovedFromList(Tank tank)
		{
			for(int i = 0; i < _nodes.Count; ++i)
				_nodes[i].OnTankRemoved(tank);
		}

		/// <summary>
		/// Uses the same key as localizedDescription, so the collected terms match the runtime
		/// lookup.
		/// </summary>
		public void LogTerms(Dictionary<string, string> terms)
		{
			AddTermKey(terms, name + "_Description", description);
		}

		/// <summary>
		/// An empty key logs a warning and is skipped. A key that already exists keeps its first
		/// text, and it warns only when the new text differs.
		/// </summary>
		protected void AddTermKey(Dictionary<string, string> terms, string key, string text)
		{
			if (string.IsNullOrEmpty(key))
			{
				Debug.LogWarning("Empty key on object " + name);
				return;
			}
			if (terms.ContainsKey(key))
			{
				if (terms[key] != text)
				{
					Debug.LogWarning("Duplicate key on object " + name + ": " + key);
				}
				return;
			}
			terms.Add(key, text);
		}
		

		#region Statics

		class Statics
		{
			public RecycleableMonoBehaviourLoader<TankAbility> tankAbilityLoader;

			public Statics()
			{
				tankAbilityLoader = new RecycleableMonoBehaviourLoader<TankAbility>("");
			}
		}

		static Statics _statics;

		/// <summary>
		/// Must run before GetAbility, which dereferences _statics without a check.
		/// </summary>
		public static void LoadTankAbilities(){
			_statics = new Statics();
		}
		
		public static void UnloadTankAbilities(){
			_statics = null;
		}
	
		/// <summary>
		/// Returns an instance from the per-prefab pool held by the static loader.
		/// </summary>
		public static TankAbility GetAbility(TankAbility abilityPrefab)
		{
			return _statics.tankAbilityLoader.GetObject(abilityPrefab);
		}
		
		#endregion
	}
}

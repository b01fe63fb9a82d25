/*
 * Runs map control points: while a point is active, tanks standing inside its polygon trigger make
 * it drop resource pickups until its supply runs out. All points share a static collection, with a
 * validator that admits only points inside the red zone. On the server, the number of points the
 * collection should keep active is worked out from the player count. The server-side activation
 * hook refills the supply, may spawn a boss, queues an activate message and creates an objective
 * indicator. Each frame, Update tints and scrolls the mesh and plays a sound when occupancy
 * changes. The instance with local authority then counts toward the next drop and spreads the
 * remaining count by message or serialized state.
 */
using Game.TankComponents;
using System;
using System.Collections;
using Utilities;
using Utilities.Networking;
using static Game.TankPlayer;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	[RequireComponent(typeof(PolygonCollider2D))]
	public class ControlPoint : NetworkWorldStaticMonoBehaviour, IRandomActiveObjectCollectionItem<ControlPoint>
	{
		/// <summary>
		/// Raised by the instance with local authority when a point gives out its last drop, just
		/// before the point leaves the active collection.
		/// </summary>
		public static event Action	onControlPointCaptured;

		public const int	minimumControlPoints		= 1;
		/// <summary>
		/// One point per sixteen players; RecalculateControlPointCount floors the product and
		/// clamps it between the minimum and maximum.
		/// </summary>
		public const float	controlPointsPerPlayer		= 0.0625F;
		public const int	maximumControlPoints		= 3;
		public const int	normalizedProgressBits		= 7;

		/// <summary>
		/// Every ControlPoint in the scene, filled by OnTankGameManagerCreated;
		/// InitializeControlPoints needs it set first.
		/// </summary>
		static ControlPoint[]							_controlPoints;
		/// <summary>
		/// Built with ValidateControlPoint as its filter; its targetActiveObjectCount is driven by
		/// RecalculateControlPointCount.
		/// </summary>
		static RandomActiveMonoBehaviourCollection<ControlPoint>	_activeControlPointsCollection;

		[Header("Resource Settings")]
		public ResourceDrop		resourceDropPrefab;
		public Vector2[]		spawnPoints;
		/// <summary>
		/// Points per drop; resources and maxResources are drop counts times this, e.g. 15 drops ×
		/// 50 = 750.
		/// </summary>
		public int				resourceDropAmount		= 50;
		/// <summary>
		/// Threshold for the drop counter, which grows each second by the occupant count (capped at
		/// maxPlayers) times resourceDropSpeedPlayerMultiplier.
		/// </summary>
		public float			resourceDropInterval	= 10F;
		public float			resourceDropSpeedPlayerMultiplier	= 1F;
		public int				maxPlayers				= 4;
		public int				maxResourceDrops		= 15;

		[Header("Network Settings")]
		public ControlPointObjectiveIndicator	objectiveIndicatorPrefab;

		[Header("Mesh Settings")]
		public float			meshHeight;

		[Header("Color Settings")]
		public Color			activeColor				= Color.blue;
		public Color			inactiveColor			= Color.red;
		
		[Header("Scroll Settings")]
		public FloatRange		scrollSpeedRange;

		[Header("Kim's Stupid Ass Settings")]
		public ParticleSystem	resourceDropParticle;
		
		[Header("Boss Settings")]
		public NPCTankArea		bossTankArea;
		public NPCTank			bossTankPrefab;
		public TankComponents.Settings.NPCTank[]	bossTankSettings;
		public float			bossTankSpawnChance;
		
		[Header("Audio Settings")]
		public AudioSource		activatedAudioSource;
		public AudioSource		deactivatedAudioSource;

		[Header("Display Settings")]
		public string			displayName;
		/// <summary>
		/// Null while the point is outside the active collection; Update and active both treat null
		/// as inactive.
		/// </summary>
		protected LinkedListNode<ControlPoint>	_activeNode;

		protected TankCollectionTrigger			_tankTrigger;
		protected List<TankPlayerReference>		_tankPlayers;
		protected ControlPointObjectiveIndicator	_indicator;
		protected int							_remainingResourceDrops;
		protected float							_resourceDropCounter;
		
		protected PolygonCollider2D				_collider;
		protected MeshRenderer					_renderer;
		protected MaterialPropertyBlock			_propertyBlock;
		protected int							_colorPropertyId;
		protected int							_mainTexOffsetId;
		protected Vector2						_mainTexScale;
		protected float							_mainTexUOffset;
		/// <summary>
		/// Occupied state from the last frame, compared in Update so the activate and deactivate
		/// sounds play only on a change.
		/// </summary>
		protected bool							_activated;

		protected NetworkWorldIdMessageHandlerDelayed<ControlPointChangeActiveMessage>	_activateMessageHandler;
		protected NetworkWorldIdMessageHandlerDelayed<ControlPointChangeActiveMessage>	_deactivateMessageHandler;
		protected NetworkWorldIdMessageHandlerDelayed<ControlPointUpdateResourcesMessage>	_updateResourcesMessage;
			
		protected NPCTank	_bossTank;
		
		public override Bounds	bounds { get { return _collider.bounds; } }
		
		public static void	OnTankGameManagerCreated()
		{
			_controlPoints = FindObjectsOfType<ControlPoint>();
			
			_activeControlPointsCollection	= new RandomActiveMonoBehaviourCollection<ControlPoint>(_controlPoints, ValidateControlPoint);
			
			TankPlayer.onPlayerAdded += OnPlayerAdded;
			TankPlayer.onPlayerRemoved += OnPlayerRemoved;
		}

		public static void	OnTankGameManagerDestroyed()
		{
			_activeControlPointsCollection	= null;

			TankPlayer.onPlayerAdded -= OnPlayerAdded;
			TankPlayer.onPlayerRemoved -= OnPlayerRemoved;
		}

		public static void	InitializeControlPoints()
		{
			// Hides every point; throws if OnTankGameManagerCreated has not filled _controlPoints
			// yet.
			for (int i = 0; i < _controlPoints.Length; ++i)
				_controlPoints[i].gameObject.SetActive(false);
		}
		
		private static void	OnPlayerAdded(TankPlayer player)
		{
			RecalculateControlPointCount();
		}
		
		private static void	OnPlayerRemoved(TankPlayer player)
		{
			RecalculateControlPointCount();
		}
		
		private static void	RecalculateControlPointCount()
		{
			// Only the server sets the target; e.g. 40 players × 0.0625 = 2.5, floored to 2; 0
			// players gives 0, raised to 1; 64 or more give 3.
			if (NetworkTransportManager.instance.isServer)
				_activeControlPointsCollection.targetActiveObjectCount	= Mathf.Clamp(Mathf.FloorToInt(TankPlayer.playerCount * controlPointsPerPlayer),
					minimumControlPoints, maximumControlPoints);
		}
		
		private static bool	ValidateControlPoint(ControlPoint controlPoint)
		{
			return Redzone.ContainsControlPoint(controlPoint);
		}
		
		public Vector2[]	points { get; protected set; }
		public Transform	transform { get; protected set; }
		LinkedListNode<ControlPoint>
		IRandomActiveObjectCollectionItem<ControlPoint>.	activeNode
		{
			get
			{
				return _activeNode;
			}
			set
			{
				_activeNode	= value;
			}
		}

		public int		maxResources
		{
			get
			{
				return maxResourceDrops * resourceDropAmount;
			}
		}

		public int		resources
		{
			get
			{
				return _remainingResourceDrops * resourceDropAmount;
			}
		}

		public bool		active
		{
			get
			{
				if (_activeNode == null)
					return false;
				
				// A point with no drops left counts as inactive even while still shown.
				return gameObject.activeSelf && _remainingResourceDrops > 0;
			}
		}
		
		protected override void	Awake()
		{
			base.Awake();

			transform	= GetComponent<Transform>();
			
			_collider		= GetComponent<PolygonCollider2D>();
			
			_activateMessageHandler	= new NetworkWorldIdMessageHandlerDelayed<ControlPointChangeActiveMessage>(id, OnActivateMessageReceived);
			_deactivateMessageHandler	= new NetworkWorldIdMessageHandlerDelayed<ControlPointChangeActiveMessage>(id, OnDeactivateMessageReceived);
			_updateResourcesMessage	= new NetworkWorldIdMessageHandlerDelayed<ControlPointUpdateResourcesMessage>(id, OnUpdateResourcesMessageReceived, OnUpdateResourcesMessageCreated);

			_tankTrigger			= new TankCollectionTrigger();
			_tankPlayers			= new List<TankPlayerReference>(30);
			
			_renderer				= GetComponent<MeshRenderer>();
			if (_renderer != null)
			{
				_propertyBlock			= new MaterialPropertyBlock();
				_colorPropertyId		= Shader.PropertyToID("_Color");
				_mainTexOffsetId		= Shader.PropertyToID("_MainTex_ST");
				// Base tiling is kept so Update can write it back into _MainTex_ST unchanged while
				// moving only the U offset.
				_mainTexScale			= _renderer.sharedMaterial.mainTextureScale;
				_mainTexUOffset			= 0.0F;
			}

			// Collider points are turned into world space once here, so moving the transform later
			// leaves points unchanged.
			points					= _collider.points;
			
			for (int i = 0; i < points.Length; ++i)
				points[i]		= transform.TransformPoint(points[i]);
		}
		
		protected void	Update()
		{
			bool	active;

			if (_activeNode == null)
				return;

			_tankTrigger.PurgeEmptyTanks();

			// Occupancy is read after the purge so gone tanks no longer count.
			active	= _tankTrigger.tanks.Count > 0;

			if (_renderer != null)
			{
				_renderer.GetPropertyBlock(_propertyBlock);
				_propertyBlock.SetColor(_colorPropertyId, active ? activeColor : inactiveColor);

				// The fraction tanks / maxPlayers picks the speed from scrollSpeedRange: 0 with
				// nobody inside, 1 at maxPlayers, above 1 beyond it.
				_mainTexUOffset	+= scrollSpeedRange.Lerp((float)_tankTrigger.tanks.Count / (float)maxPlayers) * Time.deltaTime;
				// Keeps the offset in [0,1) so it cannot grow without bound; e.g. 1.3 becomes 0.3.
				_mainTexUOffset	-= Mathf.Floor(_mainTexUOffset);

				_propertyBlock.SetVector(_mainTexOffsetId, new Vector4(_mainTexScale.x, _mainTexScale.y, _mainTexUOffset, 0.0F));

				_renderer.SetPropertyBlock(_propertyBlock);
			}
			
			if (active != _activated)
			{
				_activated	= active;
				
				if (_activated)
				{
					if (activatedAudioSource != null)
					{
						activatedAudioSource.Stop();
						activatedAudioSource.Play();
					}
				}
				else
				{
					if (deactivatedAudioSource != null)
					{
						deactivatedAudioSource.Stop();
						deactivatedAudioSource.Play();
					}
				}
			}
			
			// Visuals and audio run on every peer; only the instance with local authority drops
			// resources.
			if (!localAuthority)
				return;
			
			if (_tankTrigger.tanks.Count == 0)
				return;
			
			// With 2 tanks, multiplier 1 and interval 10, the counter reaches 10 after 5 seconds;
			// with maxPlayers 4 a fifth tank adds nothing.
			_resourceDropCounter	+= (float)Mathf.Min(_tankTrigger.tanks.Count, maxPlayers) * resourceDropSpeedPlayerMultiplier * Time.deltaTime;
			
			if (_resourceDropCounter >= resourceDropInterval)
			{
				Vector3	spawnPoint;

				// Reset to zero rather than reduced by the interval, so any overshoot in this
				// frame is lost.
				_resourceDropCounter	= 0.0F;

				// With no spawn points the drop appears at the point's own origin, since (0,0)
				// goes through TransformPoint.
				if (spawnPoints.Length == 0)
					spawnPoint = Vector3.zero;
				else
					spawnPoint = spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Length)];

				(NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer(resourceDropPrefab, null, transform.TransformPoint(spawnPoint)) as ResourceDrop).Drop(resourceDropAmount);

				_remainingResourceDrops--;

				// On the last drop the point raises the capture event and leaves the collection;
				// otherwise clients get the new count by a queued message.
				if (_remainingResourceDrops <= 0)
				{
					if (onControlPointCaptured != null)
						onControlPointCaptured.Invoke();

					_activeControlPointsCollection.DeactivateObject(this);
				}
				else
				{
					_updateResourcesMessage.QueueMessage().remainingResourceDrops	= _remainingResourceDrops;
				}
			}
		}
		
		protected void	OnDisable()
		{
			// Empties the occupant list so a point shown again starts unoccupied.
			if (_tankTrigger != null)
				_tankTrigger.tanks.Clear();
		}
		
		protected void	OnTriggerEnter2D(Collider2D collider)
		{
			_tankTrigger.OnTriggerEnter2D(collider);
		}
		
		protected void	OnTriggerExit2D(Collider2D collider)
		{
			_tankTrigger.OnTriggerExit2D(collider);
		}
		
		void	IRandomActiveObjectCollectionItem<ControlPoint>.OnActivated()
		{
			gameObject.SetActive(true);

			_remainingResourceDrops	= maxResourceDrops;
			
			// Boss, activate message, drop counter and indicator are server-only; clients just
			// show the object and refill drops in OnActivateMessageReceived.
			if (NetworkTransportManager.instance.isServer)
			{
				// A boss spawns only if area, prefab and settings exist, none is alive and a
				// random roll falls below bossTankSpawnChance.
				if (bossTankArea != null && bossTankPrefab != null && bossTankSettings.Length > 0
					&& _bossTank == null && UnityEngine.Random.value < bossTankSpawnChance)
				{
					StartCoroutine(SpawnBossTank());
				}
				
				_activateMessageHandler.QueueMessage();
				
				// Preloaded to the interval so the first frame with a tank inside drops at once.
				_resourceDropCounter	= resourceDropInterval;
				
				_indicator				= NetworkWorldRecycleableMonoBehaviour.CreateNetworkObjectServer(objectiveIndicatorPrefab, null) as ControlPointObjectiveIndicator;
				_indicator.Create(this);
			}
		}
		
		void	IRandomActiveObjectCollectionItem<ControlPoint>.OnDeactivated()
		{
			gameObject.SetActive(false);

			// Queued wherever this hook runs, unlike the activate message, which only the server
			// queues.
			_deactivateMessageHandler.QueueMessage();
			
			if (_indicator != null)
			{
				NetworkWorldRecycleableMonoBehaviour.DestroyNetworkObjectServer(_indicator);
				_indicator			= null;
			}
		}
		
		protected override void	SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
		{
			writer.Write(gameObject.activeSelf);
			// The bit width comes from maxResourceDrops, so the reader in DeserializeNetworkState
			// must have the same maxResourceDrops to decode it.
			writer.Write(_remainingResourceDrops, BitUtilities.GetBitsForValue(maxResourceDrops), false);
		}
		
		protected override void	DeserializeNetworkState(BitReader reader, float messageDelay)
		{
			gameObject.SetActive(reader.ReadBool());
			_remainingResourceDrops	= reader.ReadInt(BitUtilities.GetBitsForValue(maxResourceDrops), false);
		}
		
		protected IEnumerator	SpawnBossTank()
		{
			for (int i = 0; i < 5; ++i)
				yield return 0;

			Vector2	point;
			
			point			= bossTankArea.GetRandomIdlePoint();
			_bossTank		= NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer(bossTankPrefab, null, point) as NPCTank;
			_bossTank.Spawn(bossTankSettings[UnityEngine.Random.Range(0, bossTankSettings.Length)], bossTankArea);
			// The subscription lets OnBossTankDestroyed clear _bossTank, which allows a later
			// activation to spawn another boss.
			_bossTank.onDestroyed	+= OnBossTankDestroyed;
		}
		
		protected void	OnBossTankDestroyed(TankComponents.Tank tank)
		{
			tank.onDestroyed		-= OnBossTankDestroyed;
			_bossTank				= null;
		}

		/// <summary>
		/// Builds a wall along the polygon's outline, extruded meshHeight toward negative z, and
		/// assigns it to the MeshFilter if there is one.
		/// </summary>
		protected void	CreateMesh()
		{
			MeshFilter	meshFilter;

			meshFilter	= GetComponent<MeshFilter>();

			if (meshFilter == null)
				return;

			Vector3[]	vertices;
			int[]		triangles;
			Color[]		colors;
			
			// Two vertices per point: the base at index i and a raised copy at index n + i.
			vertices	= new Vector3[points.Length * 2];
			triangles	= new int[points.Length * 6];
			colors		= new Color[points.Length * 2];
			
			int	previousIndex;
			int	previousHeightIndex;
			
			// Starting "previous" at the last point closes the wall with the edge from the last
			// point back to the first.
			previousIndex	= points.Length - 1;
			previousHeightIndex	= vertices.Length - 1;
			
			for (int i = 0; i < points.Length; ++i)
			{
				int	index;
				int	heightIndex;
				
				index		= i;
				heightIndex	= points.Length + i;
				
				vertices[index]		= points[i];
				vertices[heightIndex] = new Vector3(points[i].x, points[i].y, -meshHeight);
				
				// Base vertices are opaque white and top ones transparent black, giving a fade up
				// the wall.
				colors[index]		= new Color(1.0F, 1.0F, 1.0F, 1.0F);
				colors[heightIndex]	= new Color(0.0F, 0.0F, 0.0F, 0.0F);
				
				int	triangleIndex;
				
				// Two triangles per edge form a quad; e.g. with 4 points, i = 0 gives (4,7,3) and
				// (0,4,3).
				triangleIndex		= i * 6;
				
				triangles[triangleIndex]	= heightIndex;
				triangles[triangleIndex + 1]	= previousHeightIndex;
				triangles[triangleIndex + 2]	= previousIndex;
				
				triangles[triangleIndex + 3]	= index;
				triangles[triangleIndex + 4]	= heightIndex;
				triangles[triangleIndex + 5]	= previousIndex;
				
				previousIndex		= index;
				previousHeightIndex	= heightIndex;
			}
			
			Mesh	mesh;
			
			mesh		= new Mesh();
			
			mesh.vertices	= vertices;
			mesh.triangles	= triangles;
			mesh.colors		= colors;
			
			meshFilter.sharedMesh	= mesh;
		}
		
		protected Tank	GetTank(Collider2D collider)
		{
			TankDamageReceiverCollision	collision;
			
			// Colliders without a TankDamageReceiverCollision give null.
			collision	= collider.GetComponent<TankDamageReceiverCollision>();
			
			if (collision == null)
				return null;
			
			return collision.damageReceiver;
		}

		protected void	OnUpdateResourcesMessageCreated(ControlPointUpdateResourcesMessage message)
		{
			// Each queued resources message also carries maxResourceDrops.
			message.maxResourceDrops	= maxResourceDrops;
		}
		
		protected void	OnActivateMessageReceived(ControlPointChangeActiveMessage message, float timeSinceMessageReceived)
		{
			gameObject.SetActive(true);
			
			// Clients refill the supply on activation, as the server does in OnActivated.
			_remainingResourceDrops		= maxResourceDrops;
		}
		
		protected void	OnDeactivateMessageReceived(ControlPointChangeActiveMessage message, float timeSinceMessageReceived)
		{
			gameObject.SetActive(false);
		}
		
		protected void	OnUpdateResourcesMessageReceived(ControlPointUpdateResourcesMessage message, float timeSinceMessageReceived)
		{
			_remainingResourceDrops		= message.remainingResourceDrops;
		}
	}
}

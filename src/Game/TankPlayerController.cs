/*
 * Creates one controller per locally owned tank player and drives that player's tank from
 * per-frame input hooks. OnNetworkWorldCreated must run first: it loads the two controller
 * prefabs, creates the shared lists, subscribes to player, tank and projectile events, and mutes
 * the audio listener. The first local player gets the input prefab and becomes
 * localPlayerController, and later ones get the AI prefab. A controller gets its tank when a
 * matching locally owned tank appears, and is destroyed along with its player. Each frame an
 * instance moves the audio listener, reads the virtual hooks that subclasses override, passes the
 * results to the tank, and flags whether any enemy tank is on screen.
 */
using System.Collections;
using System.Collections.Generic;
using BackendPlatform.ClientModels;
using Game.Drops;
using Game.TankComponents;
using Game.TankComponents.Progression;
using TankSettings = Game.TankComponents.Settings.Tank;
using Utilities;
using Utilities.CameraFollow;
using MoreMountains.NiceVibrations;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// Provides a common input interface for local player tank controllers.
	/// </summary>
	public class TankPlayerController : MonoBehaviour
	{
		/// <summary>
		/// Used only as the starting capacity of _controllers; OnTankPlayerAdded adds controllers
		/// without checking against it.
		/// </summary>
		public const int maxLocalPlayers = 1;

		/// <summary>
		/// Resources paths for the two controller prefabs, loaded in OnNetworkWorldCreated.
		/// </summary>
		private const string _playerControllerInputPrefabPath = "TankPlayerControllerInput";
		private const string _playerControllerAIPrefabPath = "TankPlayerControllerAI";

		/// <summary>
		/// The first pair is raised for the input-driven localPlayerController and the second pair
		/// for every other local controller; each is raised only after the controller is in
		/// _controllers.
		/// </summary>
		public static System.Action<TankPlayerController> onControllerAdded;
		public static System.Action<TankPlayerController> onControllerRemoved;
		public static System.Action<TankPlayerController> onAIControllerAdded;
		public static System.Action<TankPlayerController> onAIControllerRemoved;

		/// <summary>
		/// Gets the first input controlled tank player controller.
		/// </summary>
		public static TankPlayerController localPlayerController { get; private set; }

		private static TankPlayerController _inputControllerPrefab;
		private static TankPlayerController _aiControllerPrefab;
		/// <summary>
		/// Found once at world creation and repositioned by every controller's Update.
		/// </summary>
		private static Transform _audioListenerTransform;
		/// <summary>
		/// Volume saved before muting; each controller's FadeInAudio ramps back up to it.
		/// </summary>
		private static float _audioListenerVolume;
		/// <summary>
		/// One entry per locally owned player, in the order the players were added.
		/// </summary>
		private static List<TankPlayerController> _controllers;
		/// <summary>
		/// Every tank, local or remote, added while at least one controller exists; a tank added
		/// before any controller exists is never recorded here. Update scans it for enemies.
		/// </summary>
		private static List<PlayerTank> _activeTanks;

		
		public static void InitializeAudio()
		{
		}

		/// <summary>
		/// Must run before any TankPlayer or PlayerTank event arrives, because the handlers index
		/// into the lists created here.
		/// </summary>
		public static void OnNetworkWorldCreated()
		{
			_inputControllerPrefab = Resources.Load<TankPlayerController>(_playerControllerInputPrefabPath);
			_aiControllerPrefab = Resources.Load<TankPlayerController>(_playerControllerAIPrefabPath);
			_controllers = new List<TankPlayerController>(maxLocalPlayers);
			_cameraListeners = new LinkedList<ITankPlayerControllerCameraListener>();
			_activeTanks = new List<PlayerTank>();

			TankPlayer.onPlayerAdded += OnTankPlayerAdded;
			TankPlayer.onPlayerRemoved += OnTankPlayerRemoved;

			PlayerTank.onPlayerTankAdded += OnTankAdded;
			PlayerTank.onPlayerTankRemoved += OnTankRemoved;
			Projectile.onLocalPlayerProjectileHitTeammate += OnLocalPlayerProjectileHitTeammate;

			// Needs an active AudioListener in the scene, or reading .transform throws.
			_audioListenerTransform = FindObjectOfType<AudioListener>().transform;
			_audioListenerVolume = AudioListener.volume;
			// Starts silent; the volume saved above is restored gradually by FadeInAudio once a
			// controller's camera exists.
			AudioListener.volume = 0.0f;
		}

		/// <summary>
		/// Drops the lists and unsubscribes; existing controller objects and localPlayerController
		/// are left as they are.
		/// </summary>
		public static void OnNetworkWorldDestroyed()
		{
			_inputControllerPrefab = null;
			_controllers = null;
			_cameraListeners = null;
			_activeTanks = null;

			TankPlayer.onPlayerAdded -= OnTankPlayerAdded;
			TankPlayer.onPlayerRemoved -= OnTankPlayerRemoved;

			PlayerTank.onPlayerTankAdded -= OnTankAdded;
			PlayerTank.onPlayerTankRemoved -= OnTankRemoved;
			Projectile.onLocalPlayerProjectileHitTeammate -= OnLocalPlayerProjectileHitTeammate;
		}
		

		/// <summary>
		/// Remote players are ignored. If two local players join, the first gets the input prefab
		/// and becomes localPlayerController and the second gets the AI prefab; after the input
		/// player leaves, the next local player gets the input prefab again.
		/// </summary>
		private static void OnTankPlayerAdded(TankPlayer player)
		{
			if (player.id.localOwner == false)
			{
				return;
			}

			TankPlayerController controller;
			if (localPlayerController == null)
			{
				controller = Instantiate(_inputControllerPrefab);
				localPlayerController = controller;
			}
			else
			{
				controller = Instantiate(_aiControllerPrefab);
			}
			
			// Assigned after Instantiate returns, so Awake and CreateCameraFollow run before
			// player is set.
			controller.player = player;
			// Null when no camera rig exists; otherwise the camera starts following this player.
			if (controller.cameraFollow != null)
			{
				controller.cameraFollow.target = player;
			}
			
			_controllers.Add(controller);

			if (localPlayerController == controller)
			{
				if (onControllerAdded != null)
				{
					onControllerAdded(controller);
				}
			}
			else
			{
				if (onAIControllerAdded != null)
				{
					onAIControllerAdded(controller);
				}
			}
		}

		/// <summary>
		/// Raises the removed event before Destroy, so listeners still see a live controller. Unity
		/// destroys the object at the end of the frame. The break after RemoveAt keeps the loop
		/// from skipping an entry after the index shift.
		/// </summary>
		private static void OnTankPlayerRemoved(TankPlayer player)
		{
			if (player.id.localOwner == false)
			{
				return;
			}

			for (int i = 0; i < _controllers.Count; i++)
			{
				if (_controllers[i].player == player)
				{
					if (localPlayerController == _controllers[i])
					{
						localPlayerController = null;
						if (onControllerRemoved != null)
						{
							onControllerRemoved(_controllers[i]);
						}
					}
					else
					{
						if (onAIControllerRemoved != null)
						{
							onAIControllerRemoved(_controllers[i]);
						}
					}

					Destroy(_controllers[i].gameObject);
					_controllers.RemoveAt(i);
					break;
				}
			}
		}

		private static void OnTankAdded(PlayerTank tank)
		{
			// Recorded before the ownership check, so enemy tanks owned remotely are also tracked
			// for spotting.
			if (_controllers.Count > 0)
			{
				_activeTanks.Add(tank);
			}

			if (tank.id.localOwner == false)
			{
				return;
			}

			for (int i = 0; i < _controllers.Count; i++)
			{
				if (tank.player == _controllers[i].player)
				{
					// The tank is assigned before the instance OnTankAdded runs, because that
					// method subscribes to the tank's events.
					_controllers[i].tank = tank;
					_controllers[i].OnTankAdded();
				}
			}
		}

		private static void OnTankRemoved(PlayerTank tank)
		{
			if (_controllers.Count > 0)
			{
				// Removing a tank that was never recorded is harmless, because List.Remove then
				// returns false.
				_activeTanks.Remove(tank);
			}

			if (tank.id.localOwner == false)
			{
				return;
			}
			
			for (int i = 0; i < _controllers.Count; i++)
			{
				if (_controllers[i].tank == tank)
				{
					// Runs before tank is cleared, because OnTankRemoved unsubscribes from the
					// tank and passes it on.
					_controllers[i].OnTankRemoved();
					_controllers[i].tank = null;
				}
			}
		}

		/// <summary>
		/// Only the first controller whose player matches the reference is notified.
		/// </summary>
		private static void OnLocalPlayerProjectileHitTeammate(TankPlayer.TankPlayerReference player, Tank tank)
		{
			for (int i = 0; i < _controllers.Count; i++)
			{
				if (player == _controllers[i].player)
				{
					_controllers[i].OnProjectileHitTeammateTank(tank);
					return;
				}
			}
		}

		/// <summary>
		/// Gets whether or not there is input for moving.
		/// </summary>
		public bool isMoveInput { get; private set; }

		/// <summary>
		/// Gets whether or not there is input for aiming.
		/// </summary>
		public bool isAimInput { get; private set; }

		/// <summary>
		/// Gets whether or not there is input for shooting.
		/// </summary>
		public bool isFiringInput { get; private set; }

		/// <summary>
		/// Gets the tank's camera follow.
		/// </summary>
		public CameraFollow cameraFollow
		{
			get
			{
				// Null when no camera rig exists; Update and the level-up handlers check for this
				// before using the camera.
				if (_playerControllerCamera == null)
				{
					return null;
				}
				return _playerControllerCamera.cameraFollow;
			}
		}

		/// <summary>
		/// Gets the camera.
		/// </summary>
		public Camera cameraFollowCamera
		{
			get
			{
				if (_playerControllerCamera == null)
				{
					return null;
				}
				return _playerControllerCamera.cameraFollow.camera;
			}
		}

		/// <summary>
		/// Gets the camera transform.
		/// </summary>
		public Transform cameraTransform
		{
			get
			{
				if (_playerControllerCamera == null)
				{
					return null;
				}
				return _playerControllerCamera.cameraFollow.transform;
			}
		}

		/// <summary>
		/// Gets the player.
		/// </summary>
		public TankPlayer player { get; protected set; }

		/// <summary>
		/// Gets the tank.
		/// </summary>
		public PlayerTank tank { get; protected set; }

		/// <summary>
		/// Gets or sets the action to perform when the controller started spectating.
		/// </summary>
		public System.Action onBeginSpectating;

		/// <summary>
		/// Gets or sets the action to perform when the controller started play.
		/// </summary>
		public System.Action onBeginPlaying;

		/// <summary>
		/// Gets or sets the action to perform when a tank is added.
		/// </summary>
		public System.Action<PlayerTank> onTankAdded;

		/// <summary>
		/// Gets or sets the action to perform when a tank is removed.
		/// </summary>
		public System.Action<PlayerTank> onTankRemoved;

		/// <summary>
		/// Gets or sets the action to perform when one of the player's projectiles hits a teammate tank.
		/// </summary>
		public System.Action<Tank> onProjectileHitTeammateTank;

		/// <summary>
		/// Instantiated in Awake via CreateCameraFollow, so it must be assigned on every controller
		/// prefab.
		/// </summary>
		public TankPlayerControllerCamera cameraPrefab;

		/// <summary>
		/// Target follow range and center percentage that the camera blends toward while the tank
		/// levels up.
		/// </summary>
		public FloatRange levelUpCameraFollowRange;
		public float levelUpCameraCenterPercentage;

		/// <summary>
		/// Position of the audio listener along the line from player to camera: 0 is at the player
		/// and 1 is at the camera. For example, 0.25 with the player at (0,0,0) and the camera at
		/// (0,0,-20) gives (0,0,-5). Mathf.Lerp clamps the value to 0..1.
		/// </summary>
		public float normalizedAudioListenerDistance;

		protected TankPlayerControllerCamera _playerControllerCamera;
		/// <summary>
		/// Captured once from the fresh camera follow; the level-up blends start from these values
		/// and return to them.
		/// </summary>
		protected FloatRange _initialCameraFollowRange;
		protected float _initialCameraCenterPercentage;

		/// <summary>
		/// Runs inside Instantiate, before OnTankPlayerAdded assigns player. The handlers
		/// subscribed here all read player.
		/// </summary>
		protected virtual void Awake()
		{
			CreateCameraFollow();
			TankSettings.onSelectedTankChanged += OnSelectedTankChanged;
			TankUpgradeProgress.onOverrideUpgradeLevelChanged += OnTankUpgradeLevelChanged;
			SocialUserTankUpgradeProgressCollection.chestInventory.onOpenChest += OnChestOpened;
			SocialUserTankUpgradeProgressCollection.dailyChests.onOpenChest += OnChestOpened;
			SocialUserTankUpgradeProgressCollection.engramInventory.onOpenEngrams += OnEngramsOpened;
			SocialUserTankUpgradeProgressCollection.progressionCollection.onTankUpgraded += OnTankUpgraded;
		}

		/// <summary>
		/// Waits one frame plus 0.2 s, so handlers attached when onControllerAdded fires are in
		/// place before the first onBeginSpectating.
		/// </summary>
		protected IEnumerator Start()
		{
			yield return null;

			yield return new WaitForSeconds(0.2f);

			if (onBeginSpectating != null)
			{
				onBeginSpectating();
			}
		}
		
		/// <summary>
		/// Removes exactly the subscriptions that Awake added.
		/// </summary>
		protected virtual void OnDestroy()
		{
			TankSettings.onSelectedTankChanged -= OnSelectedTankChanged;
			TankUpgradeProgress.onOverrideUpgradeLevelChanged -= OnTankUpgradeLevelChanged;
			SocialUserTankUpgradeProgressCollection.chestInventory.onOpenChest -= OnChestOpened;
			SocialUserTankUpgradeProgressCollection.dailyChests.onOpenChest -= OnChestOpened;
			SocialUserTankUpgradeProgressCollection.engramInventory.onOpenEngrams -= OnEngramsOpened;
			SocialUserTankUpgradeProgressCollection.progressionCollection.onTankUpgraded -= OnTankUpgraded;
		}

		protected void Update()
		{
			Quaternion cameraNormalizedRotation;
			if (cameraTransform != null)
			{
				// Builds a rotation around world z that matches the camera's roll; it is passed to
				// the input hooks so they can turn screen-relative input into world directions.
				cameraNormalizedRotation = Quaternion.LookRotation(Vector3.forward, cameraTransform.up);
				_audioListenerTransform.position = Vector3.Lerp(player.position, cameraTransform.position, normalizedAudioListenerDistance);
				_audioListenerTransform.rotation = cameraTransform.rotation;
			}
			else
			{
				cameraNormalizedRotation = Quaternion.identity;
			}

			// With no tank the controller only clears the spotted flag and skips all input; the
			// flag is written only when it is true.
			if (tank == null)
			{
				if (player.spottedEnemy)
				{
					player.spottedEnemy = false;
				}
				return;
			}
			
			// The vector hooks run before the Is...Input checks each frame, so those checks see
			// any state the hooks just updated.
			Vector2 moveInput = UpdateMoveInput(cameraNormalizedRotation);
			Vector2 aimInput = UpdateAimInput(cameraNormalizedRotation);
			isMoveInput = IsMoveInput();
			isAimInput = IsAimInput();
			isFiringInput = IsFiringInput();

			if (isMoveInput)
			{
				// Move input is normalized, while aim input is passed unchanged so its length
				// reaches the tank.
				tank.AddMoveInput(moveInput.normalized);
			}

			if (isAimInput)
			{
				tank.AddAimInput(aimInput);
			}

			if (IsAbilityInput())
			{
				tank.UseAbility();
			}

			if (IsLevelUpInput())
			{
				tank.LevelUp();
			}

			// Set every frame, including false, so the tank stops firing as soon as the input
			// ends.
			tank.SetFiringInput(isFiringInput);

			if (cameraFollowCamera == null)
			{
				return;
			}

			// An enemy counts as spotted when its viewport point is within a 5% margin outside the
			// screen edges. For example, x = 1.03 counts and x = 1.06 does not. The loop stops at
			// the first hit.
			bool spotted = false;
			for (int i = 0; i < _activeTanks.Count; i++)
			{
				if (_activeTanks[i].player.team != player.team)
				{
					Vector2 viewportPoint = cameraFollowCamera.WorldToViewportPoint(_activeTanks[i].transform.position);
					if ((viewportPoint.x > -0.05f && viewportPoint.x < 1.05f) && (viewportPoint.y > -0.05f && viewportPoint.y < 1.05f))
					{
						spotted = true;
						break;
					}
				}
			}

			// Written only on change.
			if (player.spottedEnemy != spotted)
			{
				player.spottedEnemy = spotted;
			}
		}

		public void SelfDestructTank()
		{
			if (player != null)
			{
				player.SelfDestructTank();
			}
		}

		protected virtual void OnTankAdded()
		{
			// Keeps the device screen awake while a tank is controlled; OnTankRemoved restores the
			// system setting. The setting is global and shared by all controllers.
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			tank.onLevelUpStarted += OnTankLevelUpStarted;
			tank.onLevelUpEnded += OnTankLevelUpEnded;
			tank.onDamaged += OnTankDamaged;
			tank.onDestroyed += OnTankDestroyed;

			// The tank is announced first and then onBeginPlaying fires; OnTankRemoved mirrors
			// this order with onTankRemoved and then onBeginSpectating.
			if (onTankAdded != null)
			{
				onTankAdded(tank);
			}

			if (onBeginPlaying != null)
			{
				onBeginPlaying();
			}
		}

		protected virtual void OnTankRemoved()
		{
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			tank.onLevelUpStarted -= OnTankLevelUpStarted;
			tank.onLevelUpEnded -= OnTankLevelUpEnded;
			tank.onDamaged -= OnTankDamaged;
			tank.onDestroyed -= OnTankDestroyed;

			if (onTankRemoved != null)
			{
				onTankRemoved(tank);
			}

			if (onBeginSpectating != null)
			{
				onBeginSpectating();
			}
		}

		protected virtual void OnProjectileHitTeammateTank(Tank tank)
		{
			if (onProjectileHitTeammateTank != null)
			{
				onProjectileHitTeammateTank(tank);
			}
		}

		/// <summary>
		/// Gets whether or not there is input for the move input.
		/// </summary>
		/// <returns></returns>
		protected virtual bool IsMoveInput()
		{
			// The base controller never reports any input; subclasses override these hooks.
			return false;
		}

		/// <summary>
		/// Gets whether or not there is input for the aim input.
		/// </summary>
		/// <returns></returns>
		protected virtual bool IsAimInput()
		{
			return false;
		}

		/// <summary>
		/// Gets whether or not there is input for the firing input.
		/// </summary>
		/// <returns></returns>
		protected virtual bool IsFiringInput()
		{
			return false;
		}

		/// <summary>
		/// Gets whether or not there is input for the ability input.
		/// </summary>
		/// <returns></returns>
		protected virtual bool IsAbilityInput()
		{
			return false;
		}

		/// <summary>
		/// Gets whether or not there is input for the level up input.
		/// </summary>
		/// <returns></returns>
		protected virtual bool IsLevelUpInput()
		{
			return false;
		}

		/// <summary>
		/// Updates the move input.
		/// </summary>
		/// <param name="rotation"></param>
		/// <returns></returns>
		protected virtual Vector2 UpdateMoveInput(Quaternion rotation)
		{
			// The base ignores rotation and returns no movement.
			return Vector2.zero;
		}

		/// <summary>
		/// Updates the aim input.
		/// </summary>
		/// <param name="rotation"></param>
		/// <returns></returns>
		protected virtual Vector2 UpdateAimInput(Quaternion rotation)
		{
			return Vector2.zero;
		}

		/// <summary>
		/// Instantiates the camera rig and points its pre-cull listener back at this controller. It
		/// records the follow values the level-up blend returns to, and starts this controller's
		/// own audio fade to the volume saved at world creation.
		/// </summary>
		protected virtual void CreateCameraFollow()
		{
			_playerControllerCamera = Instantiate(cameraPrefab);
			_playerControllerCamera.listener.controller = this;
			_initialCameraFollowRange = cameraFollow.targetRadiusScaleRange;
			_initialCameraCenterPercentage = cameraFollow.centerPercentage;
			StartCoroutine(FadeInAudio(_audioListenerVolume));
		}

		protected virtual void OnTankLevelUpStarted()
		{
			if (cameraFollow == null)
			{
				return;
			}

			// Tweens over 0.2 s with quadratic ease-out, calling StartLevelUpCamera with progress
			// t.
			Tweening.instance.CustomAction(cameraTransform, 0.2f, StartLevelUpCamera, 0.0f, TweenEasing.Quadratic.EaseOut, false);
		}

		protected virtual void OnTankLevelUpEnded()
		{
			if (cameraFollow == null)
			{
				return;
			}

			Tweening.instance.CustomAction(cameraTransform, 0.2f, EndLevelUpCamera, 0.0f, TweenEasing.Quadratic.EaseOut, false);
		}

		/// <summary>
		/// Forwards to the camera rig, which shakes the camera and plays a haptic.
		/// </summary>
		protected virtual void OnTankDamaged()
		{
			if (_playerControllerCamera != null)
			{
				_playerControllerCamera.OnTankDamaged();
			}
		}

		protected virtual void OnTankDestroyed(Tank tank)
		{
			if (_playerControllerCamera != null)
			{
				_playerControllerCamera.OnTankDestroyed();
			}
		}

		/// <summary>
		/// Copies the newly selected tank settings onto the player.
		/// </summary>
		protected virtual void OnSelectedTankChanged(TankSettings tank)
		{
			player.tankSettings = tank;
		}

		protected virtual void OnTankUpgradeLevelChanged()
		{
			player.SetUpgradeLevel(TankUpgradeProgress.overrideUpgradeLevel);
		}

		protected virtual void OnChestOpened(Chest chest, OpenChestResultChestContents contents)
		{
			player.RefreshUserData();
		}

		/// <summary>
		/// Refreshes at most once. For example, items with 0, 2 and 1 tanks trigger a single
		/// refresh at the second item.
		/// </summary>
		protected virtual void OnEngramsOpened(OpenEngramsResult result)
		{
			for (int i = 0; i < result.items.Count; i++)
			{
				if (result.items[i].tanks.Count > 0)
				{
					player.RefreshUserData();
					break;
				}
			}
		}

		protected virtual void OnTankUpgraded()
		{
			player.RefreshUserData();
		}

		protected virtual void StartLevelUpCamera(Transform transform, float t)
		{
			// Blends from the initial values to the level-up values. For example, initial (1, 2),
			// level-up (1.5, 3) and t = 0.5 give (1.25, 2.5).
			FloatRange targetCameraFollowRange = new FloatRange(Mathf.Lerp(_initialCameraFollowRange.min, levelUpCameraFollowRange.min, t), Mathf.Lerp(_initialCameraFollowRange.max, levelUpCameraFollowRange.max, t));
			cameraFollow.targetRadiusScaleRange = targetCameraFollowRange;
			cameraFollow.centerPercentage = Mathf.Lerp(_initialCameraCenterPercentage, levelUpCameraCenterPercentage, t);
		}

		protected virtual void EndLevelUpCamera(Transform transform, float t)
		{
			// The reverse blend starts from the level-up values, not from wherever the start tween
			// left off.
			FloatRange targetCameraFollowRange = new FloatRange(Mathf.Lerp(levelUpCameraFollowRange.min, _initialCameraFollowRange.min, t), Mathf.Lerp(levelUpCameraFollowRange.max, _initialCameraFollowRange.max, t));
			cameraFollow.targetRadiusScaleRange = targetCameraFollowRange;
			cameraFollow.centerPercentage = Mathf.Lerp(levelUpCameraCenterPercentage, _initialCameraCenterPercentage, t);
		}

		/// <summary>
		/// Stays silent for 1 s, then ramps linearly over 3 s using frame time, then sets the exact
		/// target. For example, with a target of 0.8, 1.5 s into the ramp gives 0.4.
		/// </summary>
		protected IEnumerator FadeInAudio(float volume)
		{
			yield return new WaitForSeconds(1.0f);

			for (float time = 0.0f; time < 3.0f; time += Time.deltaTime)
			{
				AudioListener.volume = Mathf.Lerp(0.0f, volume, time / 3.0f);
				yield return null;
			}
			AudioListener.volume = volume;
		}

		/// <summary>
		/// Unity calls OnPreCull on scripts attached to a camera just before that camera culls;
		/// this one then passes its controller to every registered camera listener, in insertion
		/// order.
		/// </summary>
		public class TankPlayerControllerCameraPreCullListener : MonoBehaviour
		{
			[HideInInspector] public TankPlayerController controller;

			protected void OnPreCull()
			{
				var node = _cameraListeners.First;
				while (node != null)
				{
					node.Value.OnPlayerControllerBeginRender(controller);
					node = node.Next;
				}
			}
		}

		/// <summary>
		/// Shared by all controllers. Each listener supplies its own node, so it can sit in at most
		/// one list.
		/// </summary>
		private static LinkedList<ITankPlayerControllerCameraListener> _cameraListeners;

		public static void AddCameraListener(ITankPlayerControllerCameraListener listener)
		{
			// A node already in any list is ignored, so a listener is never added twice.
			if (listener.node.List != null)
			{
				return;
			}

			_cameraListeners.AddLast(listener.node);
		}

		public static void RemoveCameraListener(ITankPlayerControllerCameraListener listener)
		{
			// Only nodes in this list are removed; any other node is ignored.
			if (listener.node.List != _cameraListeners)
			{
				return;
			}

			_cameraListeners.Remove(listener.node);
		}
	}
}

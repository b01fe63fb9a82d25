/*
 * A floor switch that turns on for the player of the first tank inside its trigger collider. It
 * turns off again once none of that player's tanks remain inside. Trigger enter and exit events
 * feed a TankCollectionTrigger. A static list of all switches, filled when the network world is
 * created, lets UpdatePressureSwitches step every switch. Each step purges empty tanks, then
 * checks whether the held player left, then checks for a new entry. Switching on drops the plate
 * to its local origin, swaps its material and plays a sound, and switching off undoes this.
 */
using UnityEngine;

using Utilities.Networking;

namespace Game
{
	[RequireComponent(typeof(Collider2D))]
	public class PressureSwitch : Trigger
	{
		[Header("Visual Settings")]
		public GameObject pressurePlate;
		public Material pressedMaterial;

		[Header("Audio Settings")]
		public AudioSource switchOnAudioSource;
		public AudioSource switchOffAudioSource;

		/// <summary>
		/// Shared by every instance. It stays null outside the span between OnNetworkWorldCreated
		/// and OnNetworkWorldDestroyed, so UpdatePressureSwitches may only run inside that span.
		/// </summary>
		private static PressureSwitch[] _pressureSwitches = null;

		protected TankCollectionTrigger _tankTrigger = null;

		/// <summary>
		/// The player currently holding the switch on, or nullReference while the switch is off.
		/// </summary>
		protected TankPlayer.TankPlayerReference _triggeredPlayer = TankPlayer.TankPlayerReference.nullReference;

		protected Transform _pressurePlateTransform = null;

		/// <summary>
		/// Captured in Awake and restored by SwitchOff, since SwitchOn moves the plate to
		/// Vector3.zero.
		/// </summary>
		protected Vector3 _pressurePlateOriginalPosition = Vector3.zero;

		protected Collider2D _collider = null;

		protected MeshRenderer _pressurePlateRenderer = null;

		/// <summary>
		/// Only captured when the plate has a MeshRenderer; otherwise the material is never
		/// swapped.
		/// </summary>
		protected Material _pressurePlateOriginalMaterial = null;

		public new static void OnNetworkWorldCreated()
		{
			_pressureSwitches = FindObjectsOfType<PressureSwitch>();
		}

		public new static void OnNetworkWorldDestroyed()
		{
			_pressureSwitches = null;
		}

		public static void UpdatePressureSwitches()
		{
			for (int i = 0; i < _pressureSwitches.Length; i++)
			{
				_pressureSwitches[i].UpdatePressureSwitch();
			}
		}

		public override Bounds bounds
		{
			get { return _collider.bounds; }
		}

		protected override void Awake()
		{
			base.Awake();

			_collider = GetComponent<Collider2D>();

			_pressurePlateTransform = pressurePlate.transform;
			_pressurePlateOriginalPosition = _pressurePlateTransform.localPosition;

			_pressurePlateRenderer = pressurePlate.GetComponent<MeshRenderer>();
			if (_pressurePlateRenderer != null)
			{
				_pressurePlateOriginalMaterial = _pressurePlateRenderer.sharedMaterial;
			}

			_tankTrigger = new TankCollectionTrigger();
			_triggeredPlayer = TankPlayer.TankPlayerReference.nullReference;
		}

		protected void UpdatePressureSwitch()
		{
			// Purging first stops tanks that no longer exist from keeping the held player's switch
			// on.
			_tankTrigger.PurgeEmptyTanks();
			CheckTriggeredPlayerStillExists();
			CheckTriggeredPlayerEntered();
		}

		protected void OnTriggerEnter2D(Collider2D collider)
		{
			_tankTrigger.OnTriggerEnter2D(collider);
		}

		protected void OnTriggerExit2D(Collider2D collider)
		{
			_tankTrigger.OnTriggerExit2D(collider);
		}

		/// <summary>
		/// Nothing is written or read, so this class adds no switch state to network messages.
		/// </summary>
		protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
		{
		}

		protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
		{
		}

		protected override void SwitchOn(TankPlayer.TankPlayerReference player)
		{
			base.SwitchOn(player);

			_pressurePlateTransform.localPosition = Vector3.zero;
			if (_pressurePlateRenderer != null)
			{
				_pressurePlateRenderer.sharedMaterial = pressedMaterial;
			}

			if (switchOnAudioSource != null)
			{
				// Stopping before Play restarts the clip from the start even if it is still
				// sounding.
				switchOnAudioSource.Stop();
				switchOnAudioSource.Play();
			}
		}

		protected override void SwitchOff(TankPlayer.TankPlayerReference player)
		{
			base.SwitchOff(player);

			_pressurePlateTransform.localPosition = _pressurePlateOriginalPosition;
			if (_pressurePlateRenderer != null)
			{
				_pressurePlateRenderer.sharedMaterial = _pressurePlateOriginalMaterial;
			}

			if (switchOffAudioSource != null)
			{
				switchOffAudioSource.Stop();
				switchOffAudioSource.Play();
			}
		}

		protected void CheckTriggeredPlayerStillExists()
		{
			// If we have a triggered player, we should keep checking if they still exist in the tank list (not switching off if they move around).
			if (!_triggeredPlayer.isNullReference)
			{
				// One matching tank is enough to stay on. Only when no listed tank belongs to the
				// held player does the switch turn off and release that player.
				bool triggered = false;
				for (int i = 0; i < _tankTrigger.tanks.Count; i++)
				{
					if (_tankTrigger.tanks[i].IsOwner(_triggeredPlayer))
					{
						triggered = true;
					}
				}

				if (!triggered)
				{
					SwitchOff(_triggeredPlayer);
					_triggeredPlayer = TankPlayer.TankPlayerReference.nullReference;
				}
			}
		}

		protected void CheckTriggeredPlayerEntered()
		{
			if (_triggeredPlayer == null && _tankTrigger.tanks.Count > 0)
			{
				// The first tank in the collection decides who holds the switch; later tanks only
				// count while that player's tanks remain.
				_triggeredPlayer = _tankTrigger.tanks[0].player;
				SwitchOn(_triggeredPlayer);
			}
		}
	}
}

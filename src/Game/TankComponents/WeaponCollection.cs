/*
 * Owns a tank's weapons and steps them together each tick: aim rotation, aiming indicators,
 * per-weapon input and network messages. Configure rebuilds the active weapons from settings and
 * the avatar and indexes them by position, so messages can address a weapon by number. UpdateInput
 * applies the aim, then steps every weapon in that order. All weapon randomness runs inside a
 * private Random state seeded from a byte that travels in the network state, so the same seed and
 * the same calls give the same values. The global Random state is saved and restored around each
 * use.
 */
using System.Collections.Generic;
using UnityEngine;

using Utilities.Networking;
using Utilities.Recycling;
using Utilities.Extensions;

using Game.TankComponents.Messages;
using Game.TankComponents.Avatar;
using Game.TankComponents.Settings;

namespace Game.TankComponents
{
	public class WeaponCollection
	{
		/// <summary>
		/// Bit width of the serialized aim rotation, which allows 512 distinct values.
		/// </summary>
		public const int aimRotationBits = 9;
		public const int stateIndexBits = 4;

		protected NetworkWorldIdMessageHandlerDelayed<WeaponStateMessage> _weaponStateMessageHandler;
		protected NetworkWorldIdMessageHandlerDelayed<WeaponFiredMessage> _weaponFiredMessageHandler;

		protected ObjectRecycler<Weapon> _weapons;
		protected MonoBehaviourRecycler<RecycleableMonoBehaviour> _aimingIndicatorRecycler;

		/// <summary>
		/// Weapons by index, filled by Configure in the same order as the recycler's active list.
		/// Message handlers use it to look up a weapon by number.
		/// </summary>
		protected FiniteList<Weapon> _indexedWeapons;
		protected Avatar.Tank _avatar;

		protected float _aimRotation;

		protected byte _randomSeed;
		/// <summary>
		/// Holds the weapons' random sequence between ticks. UpdateInput swaps it in and out of the
		/// global state.
		/// </summary>
		protected Random.State _randomState;

		public Tank tank { get; protected set; }
		public Settings.WeaponCollection settings { get; protected set; }
		public float aimRotation
		{
			get { return _aimRotation; }
			// Setting the angle rotates the turret transforms immediately.
			set
			{
				_aimRotation = value;
				UpdateAvatarAimRotation();
			}
		}
		public int weapons { get { return _weapons.activeObjects; } }
		public Weapon this[int index] { get { return _indexedWeapons[index]; } }

		public WeaponCollection(Tank tank, RecycleableMonoBehaviour aimingIndicator)
		{
			this.tank = tank;

			_weaponStateMessageHandler = new NetworkWorldIdMessageHandlerDelayed<WeaponStateMessage>(tank.id, OnWeaponStateMessageReceived, OnWeaponStateMessageCreated);
			_weaponFiredMessageHandler = new NetworkWorldIdMessageHandlerDelayed<WeaponFiredMessage>(tank.id, OnWeaponFiredMessageReceived, OnWeaponFiredMessageCreated);

			_weapons = new ObjectRecycler<Weapon>();
			
			if(aimingIndicator != null)
				_aimingIndicatorRecycler = new MonoBehaviourRecycler<RecycleableMonoBehaviour>(aimingIndicator);

			_indexedWeapons = new FiniteList<Weapon>(10);
		}

		public void OnTankSpawned()
		{
			// Random.Range with integer bounds excludes its maximum, so the seed is 0 to 254.
			_randomSeed = (byte)Random.Range(0, 255);

			// Initialize the random state based on the random seed.
			Random.State previousState = Random.state;
			Random.InitState(_randomSeed);
			_randomState = Random.state;
			// The global generator is restored, so seeding here does not disturb other users of
			// Random.
			Random.state = previousState;
		}

		public void Configure(Settings.WeaponCollection settings, Avatar.Tank avatar, TankPlayer.TankPlayerReference player)
		{
			// The aim is re-applied only when the avatar changes.
			if(_avatar != avatar)
			{
				_avatar = avatar;
				UpdateAvatarAimRotation();
			}

			this.settings = settings;

			_weapons.DeactivateAll();
			// Weapons pair with avatar.weapons and settings.weapons by position, so the avatar
			// needs at least as many weapons as the settings list.
			while(_weapons.activeObjects < this.settings.weapons.Length)
				_weapons.ActivateObject();

			_indexedWeapons.Clear();

			int weaponIndex = 0;
			ClearAimingIndicators();

			for(LinkedListNode<Weapon> node = _weapons.firstActiveNode; node != null; node = node.Next)
			{
				_indexedWeapons.Add(node.Value);
				node.Value.Configure(tank, player, _avatar.weapons[weaponIndex], this.settings.weapons[weaponIndex], _weaponFiredMessageHandler, weaponIndex);

				// Indicators exist only for the local owner. There is one per muzzle 1.25 units
				// ahead, or, when averaging, a single one at the mean of those points, parented to
				// the first muzzle. For example, muzzles at x = ±0.5 give one indicator at x = 0.
				if(tank.id.localOwner && _aimingIndicatorRecycler != null)
				{
					if(!this.settings.weapons[weaponIndex].averageAimingIndicators)
					{
						for(int muzzleIndex = 0; muzzleIndex < _avatar.weapons[weaponIndex].muzzles.Length; muzzleIndex++)
							CreateAimingIndicator(_avatar.weapons[weaponIndex].muzzles[muzzleIndex].transform, new Vector3(0.0f, 1.25f, 0.0f));
					}
					else
					{
						Vector3 averagePosition = Vector3.zero;
						for(int muzzleIndex = 0; muzzleIndex < _avatar.weapons[weaponIndex].muzzles.Length; muzzleIndex++)
							averagePosition += _avatar.weapons[weaponIndex].muzzles[muzzleIndex].transform.TransformPoint(new Vector3(0.0f, 1.25f, 0.0f));
						averagePosition /= _avatar.weapons[weaponIndex].muzzles.Length;

						Transform lookAtTransform = _avatar.weapons[weaponIndex].muzzles[0].transform;
						CreateAimingIndicator(lookAtTransform, lookAtTransform.InverseTransformPoint(averagePosition));
					}
				}

				weaponIndex++;
			}
		}

		public void ResetToRemoteState()
		{
			for(LinkedListNode<Weapon> node = _weapons.firstActiveNode; node != null; node = node.Next)
				node.Value.ResetToRemoteState();
		}

		public void UpdateInput(Vector2 aimInput, bool firingInput, int deltaTimeMS, bool replay = false)
		{
			// Near-zero aim input keeps the last rotation but hides the indicators.
			bool showAimingIndicators = !aimInput.IsNearlyZero();

			if(showAimingIndicators)
				_aimRotation = Quaternion.LookRotation(Vector3.forward, aimInput).eulerAngles.z;
				
			UpdateAvatarAimRotation();

			if(_aimingIndicatorRecycler != null)
			{
				for(LinkedListNode<RecycleableMonoBehaviour> node = _aimingIndicatorRecycler.firstActiveNode; node != null; node = node.Next)
				{
					GameObject aimIndicator = node.Value.gameObject;
					if(aimIndicator.activeSelf != showAimingIndicators)
						aimIndicator.SetActive(showAimingIndicators);
				}
			}

			Random.State previousState = Random.state;
			// Every weapon draws from the private sequence, in weapon order, for this tick.
			Random.state = _randomState;

			LinkedListNode<Weapon> weaponNode = _weapons.firstActiveNode;
			int weaponIndex = 0;
			while(weaponNode != null)
			{
				weaponNode.Value.UpdateInput(firingInput, deltaTimeMS, replay);

				// An authority that does not own the tank sends each weapon's state every tick,
				// except during replay.
				if(tank.localAuthority && !tank.localOwner && !replay)
				{
					WeaponStateMessage message = _weaponStateMessageHandler.QueueMessage();
					message.state = weaponNode.Value.localState;
					message.weaponIndex = weaponIndex;
				}

				weaponNode = weaponNode.Next;
				weaponIndex++;
			}

			_randomState = Random.state;
			Random.state = previousState;
		}

		public void Clear()
		{
			_avatar = null;
			settings = null;
			_aimRotation = 0.0f;
			_weapons.DeactivateAll();

			ClearAimingIndicators();
		}

		public void SerializeNetworkState(BitWriter writer)
		{
			writer.WriteRotation(_aimRotation, aimRotationBits, false);
            // Only the aim and the seed travel; the receiver rebuilds the random state from the
            // seed.
            writer.Write(_randomSeed);
		}

		public void DeserializeNetworkState(BitReader reader)
		{
			_aimRotation = reader.ReadRotation(aimRotationBits, false);
            _randomSeed = reader.ReadByte();

            // Initialize the random state based on the random seed.
			Random.State previousState = Random.state;
			// Reseeding restarts the private sequence from the start of the received seed's
			// sequence.
			Random.InitState(_randomSeed);
			_randomState = Random.state;
			Random.state = previousState;
		}

		protected void OnWeaponStateMessageCreated(WeaponStateMessage message)
		{
			message.weaponCollection = this;
		}

		protected void OnWeaponFiredMessageCreated(WeaponFiredMessage message)
		{
			message.weaponCollection = this;
		}

		protected void OnWeaponStateMessageReceived(WeaponStateMessage message, float timeSinceMessagePlayback)
		{
			// The index comes from the network, so it is range-checked against the active weapon
			// count.
			if(message.weaponIndex < 0 || message.weaponIndex >= weapons)
				return;

			Weapon weapon = _indexedWeapons[message.weaponIndex];
			if(weapon == null)
				return;
			
			weapon.OnRemoteStateUpdated(message.state);
		}

		protected void OnWeaponFiredMessageReceived(WeaponFiredMessage message, float timeSinceMessagePlayback)
		{
			if(message.weaponIndex < 0 || message.weaponIndex >= weapons)
				return;

			Weapon weapon = _indexedWeapons[message.weaponIndex];
			if(weapon == null)
				return;

			weapon.PlayFireEffects(message.muzzleIndex);
		}

		protected void UpdateAvatarAimRotation()
		{
			if(_avatar == null)
				return;

			Quaternion rotation = Quaternion.AngleAxis(_aimRotation, Vector3.forward);
			for(int i = 0; i < _avatar.turretTransforms.Length; i++)
				_avatar.turretTransforms[i].rotation = rotation;
		}

		protected void ClearAimingIndicators()
		{
			if(_aimingIndicatorRecycler == null)
				return;

			// Indicators are detached from the muzzle transforms before they return to the
			// recycler.
			for(LinkedListNode<RecycleableMonoBehaviour> node = _aimingIndicatorRecycler.firstActiveNode; node != null; node = node.Next)
				node.Value.transform.parent = null;

			_aimingIndicatorRecycler.DeactivateAll();
		}

		protected void CreateAimingIndicator(Transform parent, Vector3 localPosition)
		{
			if(_aimingIndicatorRecycler == null)
				return;

			Transform aimIndicator = _aimingIndicatorRecycler.ActivateObject().transform;
			aimIndicator.parent = parent;
            aimIndicator.localRotation = Quaternion.identity;
            aimIndicator.localPosition = localPosition;
		}
	}
}

/*
 * Shows the currently selected tank as a self-driving preview. Start subscribes to the
 * selection-changed event and applies the current selection at once. Each selection destroys the
 * previous avatar and builds a new one under avatarParent, with a black outline, movement
 * particles hidden and movement audio muted. Update then steers the avatar toward random headings,
 * eases its turrets toward random angles, and keeps the camera parent on the avatar while spinning
 * it.
 */
using System;
using Game.TankComponents;
using Game.TankComponents.Avatar;
using Game.TankComponents.Settings;
using UnityEngine;
using Tank = Game.TankComponents.Avatar.Tank;
using TankSettings = Game.TankComponents.Settings.Tank;

namespace Game.UI
{
	public class ActiveTankDisplay : MonoBehaviour
	{
		public Transform avatarParent;
		public Transform cameraParent;
		/// <summary>
		/// These four ranges are sampled through Lerp with Random.value, so every new target gets a
		/// fresh random interval and blend time.
		/// </summary>
		public FloatRange moveDirectionUpdateInterval;
		public FloatRange moveDirectionDuration;
		public FloatRange turretRotationUpdateInterval;
		public FloatRange turretRotationDuration;
		/// <summary>
		/// Degrees per second about the z axis, applied through Transform.Rotate.
		/// </summary>
		public float cameraParentRotationRate;

		/// <summary>
		/// Null while no tank is selected; Update does nothing in that case.
		/// </summary>
		protected Tank _avatar;
		protected Vector2 _startingMoveDirection;
		protected Vector2 _targetMoveDirection;
		protected float _moveStartTime;
		protected float _moveDuration;
		protected float _nextMoveTime;
		protected Quaternion _startingTurretRotation;
		protected Quaternion _targetTurretRotation;
		protected float _rotationStartTime;
		protected float _rotationDuration;
		protected float _nextRotationTime;

		// Methods
		protected void Start() {
			var tank = TankSettings.selectedSettings;
			TankSettings.onSelectedTankChanged += this.OnSelectedTankChanged;
			this.OnSelectedTankChanged(tank);
		}

		protected void OnDestroy() {
			TankSettings.onSelectedTankChanged -= this.OnSelectedTankChanged;
		}

		protected void Update() {
			if (this._avatar == null) return;

			// _nextMoveTime starts at 0, so the first frame always picks a target, and that first
			// blend starts from the default zero vector.
			if (Time.time > this._nextMoveTime) {
				this._nextMoveTime = Time.time + this.moveDirectionUpdateInterval.Lerp(UnityEngine.Random.value);
				this._startingMoveDirection = this._targetMoveDirection;
				// Rotates the up vector by a random angle around z to get a unit heading in the XY
				// plane, for example 90 degrees gives (-1, 0).
				this._targetMoveDirection = (Vector2)(Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.forward) * Vector3.up);
				this._moveStartTime = Time.time;
				this._moveDuration = this.moveDirectionDuration.Lerp(UnityEngine.Random.value);
			}

			// The blend factor is elapsed time over duration; Slerp clamps it to 1, so the heading
			// rests on the target until the next pick.
			Vector2 moveDirection = Vector3.Slerp(this._startingMoveDirection, this._targetMoveDirection, (Time.time - this._moveStartTime) / this._moveDuration);
			// Frame time is passed as whole milliseconds, for example 0.0167 s becomes 17; the
			// returned offset moves avatarParent, which the movement also drives.
			this.avatarParent.position += (Vector3)this._avatar.movement.UpdateMovement(moveDirection, Mathf.RoundToInt(Time.deltaTime * 1000f));

			if (Time.time > this._nextRotationTime) {
				this._nextRotationTime = Time.time + this.turretRotationUpdateInterval.Lerp(UnityEngine.Random.value);
				this._startingTurretRotation = this._targetTurretRotation;
				// The target is the parent's current z angle plus up to 70 degrees either way, for
				// example a parent at 30 gives a target between -40 and 100.
				this._targetTurretRotation = Quaternion.Euler(0f, 0f, avatarParent.eulerAngles.z + UnityEngine.Random.Range(-70f, 70f));
				this._rotationStartTime = Time.time;
				this._rotationDuration = this.turretRotationDuration.Lerp(UnityEngine.Random.value);
			}

			// Quaternion.Lerp clamps the factor, so turrets hold the target once the duration has
			// passed.
			Quaternion rotation = Quaternion.Lerp(this._startingTurretRotation, this._targetTurretRotation, (Time.time - this._rotationStartTime) / this._rotationDuration);
			for (int i = 0; i < this._avatar.turretTransforms.Length; i++) {
				this._avatar.turretTransforms[i].rotation = rotation;
			}

			this.cameraParent.position = this.avatarParent.position;
			this.cameraParent.Rotate(new Vector3(0, 0, this.cameraParentRotationRate * Time.deltaTime));
		}
		/// <summary>
		/// Also called from Start, so the first selection goes through the same path as later
		/// changes.
		/// </summary>
		protected void OnSelectedTankChanged(TankSettings tank) {
			if (this._avatar != null) {
				// Unity destroys the old avatar at the end of the frame, but the reference is
				// replaced at once.
				Destroy(this._avatar.gameObject);
			}
			if (tank == null) {
				this._avatar = null;
				return;
			}
			// The preview always uses the first level's first collection prefab and, below, the
			// first level's stats, whatever the player has unlocked.
			this._avatar = Instantiate(tank.levelProgression.levels[0].collections[0].avatarPrefab);
			this._avatar.Initialize(tank.tankSkin);
			this._avatar.transform.parent = this.avatarParent;
			this._avatar.transform.localPosition = Vector3.zero;
			this._avatar.transform.localRotation = Quaternion.identity;
			this._avatar.movement.stats = tank.levelProgression.levels[0].stats.stats;
			// Movement is pointed at avatarParent, so moving the parent carries the avatar, which
			// sits at zero local offset.
			this._avatar.movement.transform = this.avatarParent;

			this._avatar.SetOutlineColor(Color.black);
			var ps = this._avatar.GetComponentsInChildren<TankMovementParticle>();
			for(int i = 0; i < ps.Length; ++i) {
				ps[i].gameObject.SetActive(false);
			}
			var audio = this._avatar.GetComponent<TankMovementAudioManager>();
			if (audio != null) {
				audio.overallDriveVolume = 0f;
				audio.overallIdleVolume = 0f;
			}
		}
	}

}

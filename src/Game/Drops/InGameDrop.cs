/*
 * Pickup that is thrown from a tank, bounces, hovers, then spirals into the tank and shrinks away.
 * Drop starts the bounce through the base class and starts the AnimateDrop coroutine. Touching the
 * tank after pickupDelay, or the end of collectionDelay, calls Collect, which switches to
 * AnimateCollection. That coroutine ends by running the collection callback and returning the
 * object to its recycler, so the same instance can be dropped again.
 */
using UnityEngine;
using Game.TankComponents;
using System.Collections;
using System;
using Game.TankComponents.Settings;
using BackendPlatform.ClientModels;

namespace Game.Drops {
	[RequireComponent(typeof(CircleCollider2D))]
	public class InGameDrop : BouncingDropEffect {
		#region Drop Settings
		[Header("Drop Settings")]
		public float gravity = 30;
		public float bouncePercentage = 0.75f;
		public float animationTime = 1.5f;
		public float dropDistance = 5.0f;
		public float pickupDelay = 0.5f;
		public float collectionDelay = 1.0f;
		public float rotationRate = 360;
		public float hoverRate = 1;
		public float hoverHeight = 1;
		#endregion

		#region Collection Settings
		[Header("Collection Settings")]
		public float maxCollectionDistance = 30.0f;
		public FloatRange collectionDuration = new FloatRange(0.5f, 1.5f);
		public float collectionRotationSpeed = 270;
		public float collectionHeight = 2;
		public float hoverDuration = 2.0f;
		#endregion

		#region Tween Settings
		public SerializedTweenEasing hoverEasing;
		public SerializedTweenEasing collectionEasing;
		public SerializedTweenEasing vacuumEasing;
		#endregion

		#region Audio Settings
		[Header("Audio Settings")]
		public AudioSource dropSound;
		public AudioSource bounceSound;
		#endregion

		#region Protected Variables
		protected CircleCollider2D _collider;
		protected Transform _tankTransform;
		protected Action _collectionCallback;
		#endregion

		#region BouncingDropEffect Overrides
		public override int bounceMask {
			get {
				return 16790528;
			}
		}
		#endregion

		#region Public
		protected override void Awake() {
			base.Awake();

			_collider = GetComponent<CircleCollider2D>();
		}

		/// <summary>
		/// Only a collider whose damage receiver sits on the tank this drop was thrown for collects
		/// it.
		/// </summary>
		protected void OnTriggerEnter2D(Collider2D collider) {
			TankDamageReceiverCollision receiver = collider.GetComponent<TankDamageReceiverCollision>();
			if (receiver == null) {
				return;
			}

			if (receiver.damageReceiver == null) {
				Debug.Log("No Damage Receiver On Collision: " + receiver.name);
				return;
			}

			if (receiver.damageReceiver.transform != _tankTransform) return;

			Collect();
		}

		/// <summary>
		/// The collider starts off so the drop is not collected at the spot where it spawns;
		/// UpdateDropAnimation turns it on after pickupDelay.
		/// </summary>
		public void Drop(Transform tankTransform, Action onCollected) {
			_collectionCallback = onCollected;

			_collider.enabled = false;
			_tankTransform = tankTransform;
			// Resets the scale that the collection shrink left at zero on a reused instance.
			transform.localScale = Vector3.one;

			if (dropSound != null) {
				dropSound.Stop();
				dropSound.Play();
			}

			// Launches in a random direction around the z axis.
			Drop(Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.forward) * Vector3.up, dropDistance, animationTime, 2, gravity, bouncePercentage);

			StartCoroutine(AnimateDrop(animationTime));
		}

		public override void UpdateDropAnimation(float time) {
			if(!_collider.enabled && time > pickupDelay) {
				_collider.enabled = true;
			}
			
			base.UpdateDropAnimation(time);
		}
		#endregion

		#region Protected
		#region Animate Functions
		protected void Collect() {
			// Disabling the collider and stopping all coroutines makes collection run once,
			// whether it was triggered by touch or by the timer.
			_collider.enabled = false;

			StopAllCoroutines();
			StartCoroutine(AnimateCollection());
		}

		protected IEnumerator AnimateDrop(float duration) {
			float time = 0;

			while (time < duration) {
				UpdateDropAnimation(time);

				time += Time.deltaTime;					

				transform.eulerAngles += new Vector3(0, 0, rotationRate * Time.deltaTime);

				yield return 0;
			}

			time = 0;

			while (time < collectionDelay) {
				// The z value is reset each frame before Hover adds its offset, so the offset does
				// not build up.
				transform.position = new Vector3(transform.position.x, transform.position.y, -floorPadding);

				transform.eulerAngles += new Vector3(0, 0, rotationRate * Time.deltaTime);
								
				Hover(time);

				time += Time.deltaTime;

				yield return 0;
			}

			Collect();
		}

		protected IEnumerator AnimateCollection() {
			Vector2 direction = transform.position - _tankTransform.position;
			float distance = direction.magnitude;
			// Distance is still unclamped here so that direction becomes a unit vector; it is
			// clamped afterwards.
			direction /= distance;
			distance = Mathf.Min(distance, maxCollectionDistance);

			Quaternion rotation = Quaternion.LookRotation(Vector3.forward, direction);
			// Farther drops take longer. For example, with collider radius 1,
			// maxCollectionDistance 30 and distance 15.5, the fraction is 0.5, which gives a
			// duration of 1.0 from the default 0.5 to 1.5 range and a total spin of 270 degrees.
			float duration = collectionDuration.Lerp(Mathf.InverseLerp(_collider.radius, maxCollectionDistance, distance));
			float collectionRotation = collectionRotationSpeed * duration;

			float time = 0.0f;
			Vector2 collectionPosition;
			float collectionPercentEased;

			while (time < duration) {
				collectionPercentEased = collectionEasing.function(time, duration);
				// The offset from the tank shrinks with the eased progress while it rotates,
				// tracing a spiral that ends on the tank.
				collectionPosition = _tankTransform.position + rotation * Quaternion.Euler(0, 0, collectionRotation * collectionPercentEased) * Vector2.up * (1 - collectionPercentEased) * distance;
				transform.position = new Vector3(collectionPosition.x, collectionPosition.y, -collectionHeight * collectionPercentEased);

				transform.eulerAngles += new Vector3(0, 0, rotationRate * 3 * Time.deltaTime);

				time += Time.deltaTime;

				yield return 0;
			}

			time = 0;

			while (time < hoverDuration) {
				transform.position = _tankTransform.position + new Vector3(0, 0, -collectionHeight);

				transform.eulerAngles += new Vector3(0, 0, rotationRate * Time.deltaTime);

				Hover(time);

				time += Time.deltaTime;
		
				yield return 0;
			}

			time = 0;
			Vector3 startScale = transform.localScale;

			// Over a fixed 0.2 seconds the drop shrinks to nothing while sinking from hover height
			// onto the tank.
			while (time < 0.2f) {
				float vacuumPercentEased = vacuumEasing.function(time, 0.2f);

				transform.localScale = Vector3.Lerp(startScale, Vector3.zero, vacuumPercentEased);
				transform.position = _tankTransform.position + new Vector3(0, 0, -collectionHeight * (1 - vacuumPercentEased));

				time += Time.deltaTime;

				yield return 0;
			}

			if (_collectionCallback != null) _collectionCallback();

			recycler.DeactivateObject(this);
		}

		protected void Hover(float time) {
			// Triangle wave that goes from 0 up to 1 and back every hoverRate seconds. With
			// hoverRate 1, times 0.25 and 0.75 both give 0.5 and time 0.5 gives 1, before easing.
			var alpha = time / hoverRate;
			alpha = alpha - Mathf.Floor(alpha);

			if (alpha < 0.5f) {
				alpha *= 2.0f;
			}
			else {
				alpha = -(alpha - 1) * 2.0f;
			}

			alpha = hoverEasing.function(alpha, 1.0f);

			transform.position = transform.position + new Vector3(0, 0, alpha * -hoverHeight);
		}
		#endregion

		#region BouncingDropEffect Overrides
		protected override void OnBounceOnFloor() {
			base.OnBounceOnFloor();

			if(bounceSound != null) {
				bounceSound.Stop();
				bounceSound.Play();
			}
		}

		protected override void OnBounceOnWall() {
			base.OnBounceOnWall();

			if (bounceSound != null) {
				bounceSound.Stop();
				bounceSound.Play();
			}
		}
		#endregion
		#endregion
	}
}

/*
 * Keeps one pooled widget for each live objective indicator of type T and arranges them around the
 * screen center for the local player. Controller events set or clear the tracked controller, and
 * Update does nothing while none is set. Each frame the pool is resized to
 * ObjectiveIndicator<T>.indicators. Active nodes are then paired with indicators by index, and
 * each one is shown or hidden through ShowOnHUD, updated, and placed on a ring in normalized
 * canvas space. Nothing is subscribed or pooled outside play mode.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Utilities;
using Utilities.Extensions;
using Utilities.Recycling;

namespace Game.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class ObjectiveIndicatorManager<T, U> : UIBehaviour where T : ObjectiveIndicator<T> where U : ObjectiveIndicator<U, T>
	{
		protected TankPlayerController _controller;
		public U objectiveIndicatorPrefab;
		public float screenRadius;
		protected MonoBehaviourRecycler<U> _objectiveIndicators;
		protected RectTransform _canvasTransform;

		// Methods
		protected override void Awake() {
			base.Awake();
			// Outside play mode, no event subscriptions or pool are created, and OnDestroy and
			// Update return early to match.
			if (!Application.isPlaying) {
				return;
			}
			TankPlayerController.onControllerAdded += this.OnControllerAdded;
			TankPlayerController.onControllerRemoved += this.OnControllerRemoved;
			this._objectiveIndicators = new MonoBehaviourRecycler<U>(this.objectiveIndicatorPrefab);
			this._canvasTransform = base.GetComponent<RectTransform>();
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			if (!Application.isPlaying) {
				return;
			}
			TankPlayerController.onControllerAdded -= this.OnControllerAdded;
			TankPlayerController.onControllerRemoved -= this.OnControllerRemoved;
		}

		protected void Update() {
			if (!Application.isPlaying || (this._controller == null)) {
				return;
			}

			// The two loops grow or trim the pool from its end until the active count equals the
			// indicator count.
			while (this._objectiveIndicators.activeObjects < ObjectiveIndicator<T>.indicators) {
				U obj = this._objectiveIndicators.ActivateObject();
				obj.transform.SetParent(this._canvasTransform);
				obj.transform.localScale = Vector3.one;
			}
			while (this._objectiveIndicators.activeObjects > ObjectiveIndicator<T>.indicators) {
				this._objectiveIndicators.DeactivateObject(this._objectiveIndicators.lastActiveObject);
			}

			// Undoes the camera's roll, turning world directions into screen directions: a
			// direction equal to the camera's up maps to screen up.
			Quaternion to = Quaternion.Inverse(Quaternion.LookRotation(Vector3.forward, this._controller.cameraTransform.up));
			var node = this._objectiveIndicators.firstActiveNode;
			int index = 0;
			while (node != null) {
				// Pairing relies on pool order matching indicator index order.
				T indicator = ObjectiveIndicator<T>.GetIndicator(index);
				bool indicatorOnScreen = indicator.ShowOnHUD(this._controller.cameraFollowCamera, this._controller.player);
				var direction = (Vector2)(to * (Vector3)indicator.GetDirectionToPlayer(this._controller.player));
				// For example, direction (1, 0) with screenRadius 0.4 gives normalized (0.9, 0.5),
				// right of center.
				var position = this._canvasTransform.NormalizedToLocalPosition(new Vector2(0.5f, 0.5f) + (direction * this.screenRadius));
				U obj = node.Value;
				if (indicatorOnScreen != obj.gameObject.activeSelf) {
					obj.gameObject.SetActive(indicatorOnScreen);
				}
				obj.UpdateIndicator(indicator, this._controller.player, direction);
				obj.transform.localPosition = position;
				++index;
				node = node.Next;
			}
		}

		protected void OnControllerAdded(TankPlayerController controller) {
			this._controller = controller;
		}

		protected void OnControllerRemoved(TankPlayerController controller) {
			this._controller = null;
		}
	}

}

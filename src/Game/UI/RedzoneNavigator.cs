/*
 * Shows a red-zone warning and an arrow leading the local tank toward a neighboring sector it can
 * escape to. Without a controller, tank or local sector, both are hidden. Otherwise the warning
 * shows, and the neighbors whose rank is known and not above the current sector's rank are
 * scanned. Open neighbors win, and the nearest of them is chosen; failing any, the nearest
 * eligible neighbor is used. The arrow shows unless an open neighbor's closest point is within the
 * tank's collider radius plus 0.1.
 */
using UnityEngine;

namespace Game.UI
{
	public class RedzoneNavigator : MonoBehaviour
	{
		public Transform arrow;
		public GameObject warning;

		TankPlayerController _controller;

		void Awake() {
			TankPlayerController.onControllerAdded += OnTankPlayerControllerAdded;
			TankPlayerController.onControllerRemoved += OnTankPlayerControllerRemoved;
		}

		void OnDestroy() {
			TankPlayerController.onControllerAdded -= OnTankPlayerControllerAdded;
			TankPlayerController.onControllerRemoved -= OnTankPlayerControllerRemoved;
		}

		void LateUpdate() {
			if ((_controller == null) || (_controller.tank == null) || (Redzone.localPlayerSector == null)) {
				if (arrow.gameObject.activeSelf) {
					arrow.gameObject.SetActive(false);
				}
				if (warning.gameObject.activeSelf) {
					warning.gameObject.SetActive(false);
				}
				return;
			}

			if (!warning.gameObject.activeSelf) {
				warning.gameObject.SetActive(true);
			}

			byte rank;
			if (!Redzone.GetSectorRank(Redzone.localPlayerSector.index, out rank)) {
				// If the current sector has no rank, the arrow keeps whatever state and direction
				// it had last frame.
				return;
			}

			Vector2 position = _controller.tank.transform.position;
			Vector2 closestPoint = Vector2.zero;
			// MaxValue makes the first eligible neighbor always become the first candidate.
			float closestDistanceSqr = float.MaxValue;
			bool safeNeighbor = false;
			for (int i = 0; i < Redzone.localPlayerSector.neighbors.Length; ++i) {
				byte neighborRank;
				if (!Redzone.GetSectorRank(Redzone.localPlayerSector.neighbors[i].neighbor.index, out neighborRank) || (neighborRank > rank)) {
					continue;
				}
				Vector2 neighborPoint = Redzone.localPlayerSector.neighbors[i].GetClosestPoint(position);
				float distanceSqr = Vector2.SqrMagnitude(neighborPoint - position);
				// Once an open neighbor has been found, closed neighbors no longer compete.
				if (safeNeighbor) {
					if (Redzone.localPlayerSector.neighbors[i].neighbor.state == RedzoneSectorState.Open) {
						if (distanceSqr < closestDistanceSqr) {
							closestDistanceSqr = distanceSqr;
							closestPoint = neighborPoint;
						}
					}
				} else {
					// The first open neighbor replaces any closed candidate even if that one was
					// nearer.
					if (Redzone.localPlayerSector.neighbors[i].neighbor.state == RedzoneSectorState.Open) {
						safeNeighbor = true;
						closestPoint = neighborPoint;
						closestDistanceSqr = distanceSqr;
					} else {
						if (distanceSqr < closestDistanceSqr) {
							closestDistanceSqr = distanceSqr;
							closestPoint = neighborPoint;
						}
					}
				}
			}

			// The comparison is squared, for example radius 0.5 gives 0.6, which becomes 0.36 to
			// compare against the squared distance.
			float safeRadius = _controller.tank.localCollider.radius + 0.1f;
			safeRadius *= safeRadius;
			if ((closestDistanceSqr > safeRadius) || !safeNeighbor) {
				if (!arrow.gameObject.activeSelf) {
					arrow.gameObject.SetActive(true);
				}
			} else {
				if (arrow.gameObject.activeSelf) {
					arrow.gameObject.SetActive(false);
				}
			}
			arrow.transform.localPosition = _controller.tank.transform.localPosition;
			// Points the arrow from the tank toward the chosen closest point.
			arrow.transform.up = closestPoint - position;
		}

		void OnTankPlayerControllerAdded(TankPlayerController controller) {
			_controller = controller;
		}

		void OnTankPlayerControllerRemoved(TankPlayerController controller) {
			_controller = null;
		}
	}

}

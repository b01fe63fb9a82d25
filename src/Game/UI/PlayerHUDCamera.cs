/*
 * Overlay camera that follows the player's camera to draw the HUD. When a controller appears, it
 * copies the follow camera's settings and renders only layer 5, Unity's UI layer. It clears depth
 * only, so it draws over the scene. It then parents itself at the camera transform's origin so it
 * moves with it; removal only unparents it.
 */
using UnityEngine;

namespace Game.UI
{
	[RequireComponent(typeof(Camera))]
	public class PlayerHUDCamera : MonoBehaviour
	{
		public Transform transform { get; protected set; }

		protected Camera _camera;

		// Methods
		protected void Awake() {
			transform = GetComponent<Transform>();
			_camera = GetComponent<Camera>();
			TankPlayerController.onControllerAdded += OnControllerAdded;
			TankPlayerController.onControllerRemoved += OnControllerRemoved;
		}

		protected void OnDestroy() {
			TankPlayerController.onControllerAdded -= OnControllerAdded;
			TankPlayerController.onControllerRemoved -= OnControllerRemoved;
		}

		protected void OnControllerAdded(TankPlayerController controller) {
			_camera.CopyFrom(controller.cameraFollowCamera);
			_camera.cullingMask = 1 << 5;
			_camera.clearFlags = CameraClearFlags.Depth;
			transform.parent = controller.cameraTransform;
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
		}

		protected void OnControllerRemoved(TankPlayerController controller) {
			transform.parent = null;
		}
	}

}

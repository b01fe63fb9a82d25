/*
 * A free camera placed at the origin and pulled back along negative z by 80% of its far clip
 * distance. It pans in x,y using the named joystick's axis times moveSpeed per second.
 */
using UnityEngine;
using Utilities.Input;

namespace Game
{
	[RequireComponent (typeof (Camera))]
	public class TankGameServerViewer : MonoBehaviour
	{
		public void Awake ()
		{
			// The new transform property hides Component.transform and caches the Transform once.
			transform = GetComponent<Transform> ();
			transform.position = new Vector3 (0, 0, GetComponent<Camera> ().farClipPlane * -0.8f);
		}
		public void Update ()
		{
			var moveInput = InputManager.current.joystickInputs [moveJoystick].axis;
			transform.position += (Vector3)moveInput * moveSpeed * Time.deltaTime;
		}

		public new Transform transform { get; protected set; }
		public float moveSpeed;
		public string moveJoystick;
	}
}

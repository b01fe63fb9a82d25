using UnityEngine;

namespace Utilities.CameraFollow
{
	/// <summary>
	/// Moves its transform (the camera rig, looking along +z) to keep a target in view. The target
	/// may stray from the view centre by centerPercentage of the half view before the rig follows;
	/// the half view height stays within targetRadiusScaleRange times the target's radius.
	/// </summary>
	public class CameraFollow : MonoBehaviour
	{
		public Camera camera;
		public FloatRange targetRadiusScaleRange;
		[Range(0f, 1f)] public float centerPercentage;

		public ICameraFollowTarget target { get; set; }

		protected void LateUpdate()
		{
			if (target == null || camera == null)
			{
				return;
			}

			Vector3 targetPosition = target.cameraFollowPosition + target.cameraFollowVelocity * Time.deltaTime;
			Vector3 position = transform.position;

			// Zoom: the current half height, scaled to the target's radius, is clamped into the range.
			float radius = Mathf.Max(target.cameraFollowRadius, 0.0001f);
			float distance = Mathf.Max(targetPosition.z - position.z, 0.0001f);
			float tan = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
			float halfHeight = camera.orthographic ? camera.orthographicSize : distance * tan;
			halfHeight = radius * targetRadiusScaleRange.Clamp(halfHeight / radius);
			if (camera.orthographic)
			{
				camera.orthographicSize = halfHeight;
			}
			else
			{
				position.z = targetPosition.z - halfHeight / tan;
			}

			// Follow: the target stays inside the centre part of the view.
			Vector2 offset = (Vector2)(targetPosition - position);
			Vector2 allowed = new Vector2(halfHeight * camera.aspect, halfHeight) * centerPercentage;
			position.x = targetPosition.x - Mathf.Clamp(offset.x, -allowed.x, allowed.x);
			position.y = targetPosition.y - Mathf.Clamp(offset.y, -allowed.y, allowed.y);

			transform.position = position;
		}
	}
}

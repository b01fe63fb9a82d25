using UnityEngine;

namespace Utilities.CameraFollow
{
	/// <summary>
	/// What a CameraFollow keeps in view: a point, how fast it moves and how big it is.
	/// </summary>
	public interface ICameraFollowTarget
	{
		Vector3 cameraFollowPosition { get; }
		Vector3 cameraFollowVelocity { get; }
		float cameraFollowRadius { get; }
	}
}

/*
 * Camera rig prefab holding the follow camera, pre-cull listener and shake. On damage or
 * destruction it shakes the camera with the matching settings and plays a medium or heavy haptic.
 */
using MoreMountains.NiceVibrations;
using Utilities;
using Utilities.CameraFollow;
using UnityEngine;

namespace Game
{
	public class TankPlayerControllerCamera : MonoBehaviour
	{
		public CameraFollow cameraFollow;
		public TankPlayerControllerCameraPreCullListener listener;
		public TransformShake cameraShake;
		public TransformShakeSettings tankDamagedShake;
		public TransformShakeSettings tankDestroyedShake;

		public void OnTankDamaged()
		{
			cameraShake.Shake(tankDamagedShake);
			MMVibrationManager.Haptic(HapticTypes.MediumImpact);
		}

		public void OnTankDestroyed()
		{
			cameraShake.Shake(tankDestroyedShake);
			MMVibrationManager.Haptic(HapticTypes.HeavyImpact);
		}
	}
}

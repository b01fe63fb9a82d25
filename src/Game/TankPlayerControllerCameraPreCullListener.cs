/*
 * Empty top-level subclass of the nested pre-cull listener, used by the camera rig's field.
 */
namespace Game
{
	public class TankPlayerControllerCameraPreCullListener : TankPlayerController.TankPlayerControllerCameraPreCullListener
	{
	}
}

using System.Collections.Generic;

namespace Game
{
	/// <summary>
	/// An object told, before each local player controller's camera renders, which controller is
	/// about to draw; it keeps its own list node so TankPlayerController can add and remove it
	/// without a search.
	/// </summary>
	public interface ITankPlayerControllerCameraListener
	{
		LinkedListNode<ITankPlayerControllerCameraListener> node { get; }

		void OnPlayerControllerBeginRender(TankPlayerController controller);
	}
}

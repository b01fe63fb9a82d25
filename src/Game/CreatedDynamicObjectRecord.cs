using Utilities.Networking;
using Utilities.Recycling;

namespace Game
{
	/// <summary>
	/// A network object a spawn node created, kept so the node can remove it when deactivated.
	/// </summary>
	public class CreatedDynamicObjectRecord : RecycleableObject<CreatedDynamicObjectRecord>
	{
		public NetworkWorldDynamicMonoBehaviour item;

		public override void OnDeactivate()
		{
			item = null;
		}
	}
}

/*
 * Base for mine nodes that spawn tank-spawned items. It binds the generic spawning node to Mine,
 * gives default listener callbacks that return false, and returns itself as the event listener.
 */
using Utilities.Networking;

namespace Game.MineNodes
{
	public class CreateTankSpawnedItemsNode : Game.CreateTankSpawnedItemsNode<Mine, IMineEventListener>, IMineEventListener
	{
		public virtual bool OnUpdated(float time, ref float rotation)													{ return false; }
		public virtual bool OnHitDamageReceiverCollision(DamageReceiverCollision collision)								{ return false; }
		
		
		protected override IMineEventListener GetEventListener()														{ return this; }
	}
}

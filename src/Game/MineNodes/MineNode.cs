/*
 * Base mine node that ties the generic tank-spawned-item node to Mine. Its listener callbacks
 * return false unless overridden, and it is its own event listener.
 */
using Utilities.Networking;

namespace Game.MineNodes
{
	public class MineNode : TankSpawnedItemNode<Mine, IMineEventListener>, IMineEventListener
	{
		public virtual bool OnUpdated(float time, ref float rotation)													{ return false; }
		public virtual bool OnHitDamageReceiverCollision(DamageReceiverCollision collision)								{ return false; }
		
		
		protected override IMineEventListener GetEventListener()														{ return this; }
	}
}

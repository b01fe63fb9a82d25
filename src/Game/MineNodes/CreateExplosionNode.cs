/*
 * Mine-side base for explosion nodes: every mine event handler is a no-op returning false, and the
 * node hands itself to the base as the listener.
 */
using UnityEngine;

namespace Game.MineNodes
{
	public class CreateExplosionNode : Game.CreateExplosionNode<Mine, IMineEventListener>, IMineEventListener
	{
		// Overrides
		public virtual bool OnUpdated(float time, ref float rotation) { return false; }
		public virtual bool OnHitDamageReceiverCollision(DamageReceiverCollision collision){ return false; }
		
		protected override IMineEventListener GetEventListener() { return this; }
	}
}

/*
 * Mine version of the generic rotate node. On each update it adds the inherited per-time rotation
 * change to the rotation passed by reference.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game.MineNodes
{
	[AddComponentMenu("Mine Nodes/Rotate")]
	public class Rotate : Game.Rotate<Mine, IMineEventListener>, IMineEventListener
	{
		public virtual bool OnUpdated(float time, ref float rotation)
		{
			// The change goes into the ref value rather than the transform, so the caller applies
			// it.
			rotation += GetDeltaRotation(time);
			return false;
		}
		
		
		public virtual bool OnHitDamageReceiverCollision(DamageReceiverCollision collision)
		{
			return false;
		}
		
		
		protected override IMineEventListener GetEventListener()
		{
			return this;
		}
	}
}

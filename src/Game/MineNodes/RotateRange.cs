/*
 * Mine version of the range-rotate node. On creation it sets a starting rotation, and on each
 * update it adds the inherited rotation change to the ref rotation.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game.MineNodes
{
	[AddComponentMenu("Mine Nodes/Rotate")]
	public class RotateRange : Game.RotateRange<Mine, IMineEventListener>, IMineEventListener
	{
		public override void OnCreated()
		{
			base.OnCreated();
			
			// Only the instance with local authority turns the transform. The base OnCreated still
			// runs on every instance.
			if(!_tankSpawnedItem.localAuthority) return;
			
			float initialRotation = GetInitialRotation();
			_tankSpawnedItem.transform.Rotate(Vector3.forward, initialRotation);
		}
		
		public virtual bool OnUpdated(float time, ref float rotation)
		{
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

/*
 * Mine version of the generic scale node. It passes each update's time to the inherited
 * OnTimeChanged and otherwise uses no-op listener callbacks that return false.
 */
using UnityEngine;
using Utilities.Networking;

namespace Game.MineNodes
{
	[AddComponentMenu("Mine Nodes/Scale")]
	public class Scale : Game.Scale<Mine, IMineEventListener>, IMineEventListener
	{
		public virtual bool OnUpdated(float time, ref float rotation)
		{
			OnTimeChanged(time);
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

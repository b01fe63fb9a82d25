/*
 * Mine version of the node that sets team objects active. It meets the mine listener interface
 * with callbacks that return false and returns itself as the event listener.
 */
using UnityEngine;

using Game.TankComponents;
using Utilities.Networking;

namespace Game.MineNodes
{
	[AddComponentMenu("Mine Nodes/Set Team Objects Active")]
	public class SetTeamObjectsActive : Game.SetTeamObjectsActive<Mine, IMineEventListener>, IMineEventListener
	{
		public virtual bool OnUpdated(float time, ref float rotation)
		{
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

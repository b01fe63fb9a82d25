/*
 * Mine version of the team-material node. It supplies the mine listener interface with callbacks
 * that return false and names itself as the event listener.
 */
using UnityEngine;

namespace Game.MineNodes
{
	[AddComponentMenu("Mine Nodes/Set Team Material")]
	public class SetTeamMaterial : Game.SetTeamMaterial<Mine, IMineEventListener>, IMineEventListener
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

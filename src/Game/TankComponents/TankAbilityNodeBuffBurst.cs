/*
 * Ability node that applies a buff once, on use, to each tank in the provider that matches its
 * target type. Teammates get it only when set to Teammates, and other tanks only when set to
 * Enemy.
 */
using UnityEngine;

namespace Game.TankComponents
{
	[AddComponentMenu("Ability Nodes/Buff Burst")]
	public class TankAbilityNodeBuffBurst : TankAbilityNode
	{
		public TankBuff buff;
		public TankAbilityBuffPlayerType playerType;
		
		/// <summary>
		/// Order -1 runs this node before nodes with the default order.
		/// </summary>
		protected override int _order																							{ get { return -1; } }
		
		
		public override void OnUsed()
		{
			base.OnUsed();
			
			for(int i = 0; i < _ability.tankProvider.tanks.Count; ++i) 
			{
				AddBuffToTank(_ability.tankProvider.tanks[i]);
			}
		}
		
		
		protected void AddBuffToTank(Tank tank)
		{
			if(!CheckValidTank(tank)) return;
			
			tank.AddBuff(buff);
		}
		
		
		protected bool CheckValidTank(Tank tank)
		{
			// Teammates match only the Teammates setting, and all other tanks match only Enemy.
			if(tank.IsTeammate(_ability.player)) return playerType == TankAbilityBuffPlayerType.Teammates;
			return playerType == TankAbilityBuffPlayerType.Enemy;
		}
	}
}

/*
 * Ability node that keeps a buff on matching tanks for as long as the ability runs. Buffs go on
 * when it is used and on each tank added later. They come off when it stops and when a tank leaves
 * the provider. A tank-to-buff map records each applied buff, so the same one can be removed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.TankComponents
{
	[AddComponentMenu("Ability Nodes/Buff Over Time")]
	public class TankAbilityNodeBuffOverTime : TankAbilityNode
	{
		public TankBuff buff;
		public TankAbilityBuffPlayerType playerType;
		
		/// <summary>
		/// Maps each buffed tank to the handle AddBuff returned. RemoveBuff needs that handle.
		/// </summary>
		protected Dictionary<Tank, TankBuffManager.ActiveTankBuff> _buffReferences;
		
		protected override int _order																							{ get { return -1; } }
		
		
		protected override void Awake()
		{
			base.Awake();
			
			_buffReferences = new Dictionary<Tank, TankBuffManager.ActiveTankBuff>();
		}
		
		
		public override void OnUsed()
		{
			base.OnUsed();
			
			for(int i = 0; i < _ability.tankProvider.tanks.Count; ++i) 
			{
				AddBuffToTank(_ability.tankProvider.tanks[i]);
			}
		}
		
		
		public override void OnStopped()
		{
			base.OnStopped();
			
			// Walks the provider's tanks before the ability clears its tank list.
			for(int i = 0; i < _ability.tankProvider.tanks.Count; ++i)
			{
				RemoveBuffFromTank(_ability.tankProvider.tanks[i]);
			}
			
			// Clears the map so a reused instance starts the next use empty.
			_buffReferences.Clear();
		}
		
		
		public override void OnTankAdded(Tank tank)
		{
			base.OnTankAdded(tank);
			
			AddBuffToTank(tank);
		}
		
		
		public override void OnTankRemoved(Tank tank)
		{
			base.OnTankRemoved(tank);
			
			RemoveBuffFromTank(tank);
		}
		
		
		protected void AddBuffToTank(Tank tank)
		{
			if(!CheckValidTank(tank)) return;
			// A tank already in the map is skipped, so it never gets a second copy of the buff.
			if(_buffReferences.ContainsKey(tank)) return;
			
			_buffReferences.Add(tank, tank.AddBuff(buff));
		}
		
		
		protected void RemoveBuffFromTank(Tank tank)
		{
			if(!CheckValidTank(tank)) return;
			
			TankBuffManager.ActiveTankBuff buffReference;
			// Tanks with no recorded buff are ignored.
			if(!_buffReferences.TryGetValue(tank, out buffReference)) return;
			
			tank.RemoveBuff(buffReference);
			_buffReferences.Remove(tank);
		}
		
		
		/// <summary>
		/// Teammates match only the Teammates setting, and all other tanks match only Enemy.
		/// </summary>
		protected bool CheckValidTank(Tank tank)
		{
			if(tank.IsTeammate(_ability.player)) return playerType == TankAbilityBuffPlayerType.Teammates;
			return playerType == TankAbilityBuffPlayerType.Enemy;
		}
	}
}

/*
 * Base class for the components that make up an ability's behaviour. Each one registers with the
 * TankAbility on its GameObject in Awake. It then gets the ability's use, tick, stop and tank list
 * callbacks, in ascending order.
 */
using System;
using UnityEngine;

namespace Game.TankComponents
{
	public class TankAbilityNode : MonoBehaviour, IComparable<TankAbilityNode>
	{
		protected TankAbility															_ability;
		protected virtual int															_order										{ get { return 0; } }
		
		
		protected virtual void Awake()
		{
			// Needs a TankAbility on the same GameObject. Registration happens here, before the
			// ability sorts its nodes.
			_ability = GetComponent<TankAbility>();
			_ability.AddAbilityNode(this);
		}
		
		
		public virtual void OnUsed()
		{
			
		}
		
		
		public virtual void OnTicked()
		{
			
		}
		
		
		public virtual void OnStopped()
		{
			
		}
		
		public virtual void OnTankAdded(Tank tank)
		{

		}


		public virtual void OnTankRemoved(Tank tank)
		{

		}
		
		/// <summary>
		/// Sorts in ascending order, so nodes with order -1 run before nodes with the default 0.
		/// </summary>
		public int CompareTo(TankAbilityNode node)
		{
			return _order.CompareTo(node._order);
		}
	}
}

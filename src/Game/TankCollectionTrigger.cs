using System.Collections.Generic;
using Game.TankComponents;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// The player tanks inside a trigger volume. Its owner hands on its trigger callbacks; each tank
	/// is listed once, whichever of its colliders entered.
	/// </summary>
	public class TankCollectionTrigger
	{
		public List<PlayerTank> tanks { get; protected set; }

		public TankCollectionTrigger()
		{
			tanks = new List<PlayerTank>();
		}

		public void OnTriggerEnter2D(Collider2D collider)
		{
			PlayerTank tank = collider.GetComponentInParent<PlayerTank>();
			if (tank != null && !tanks.Contains(tank))
			{
				tanks.Add(tank);
			}
		}

		public void OnTriggerExit2D(Collider2D collider)
		{
			PlayerTank tank = collider.GetComponentInParent<PlayerTank>();
			if (tank != null)
			{
				tanks.Remove(tank);
			}
		}

		/// <summary>
		/// Drops tanks that were destroyed, deactivated or recycled while inside, since no exit
		/// callback reports them.
		/// </summary>
		public void PurgeEmptyTanks()
		{
			for (int i = tanks.Count - 1; i >= 0; i--)
			{
				if (tanks[i] == null || !tanks[i].isActiveAndEnabled || tanks[i].destroyed)
				{
					tanks.RemoveAt(i);
				}
			}
		}

		public void Clear()
		{
			tanks.Clear();
		}
	}
}

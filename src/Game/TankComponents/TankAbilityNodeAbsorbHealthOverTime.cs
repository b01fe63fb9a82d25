/*
 * Ability node that drains health from tanks in its provider over the ability's duration. The
 * drain is spread by elapsed fraction, and each tick deals only the amount not yet dealt. A share
 * of the total drained is then given to the user, or to every teammate.
 */
using UnityEngine;

namespace Game.TankComponents
{
	[AddComponentMenu("Ability Nodes/Absorb Health Over Time")]
	public class TankAbilityNodeAbsorbHealthOverTime : TankAbilityNode
	{
		public int totalAbsorbAmount;
		public float absorbPercentage = 1f;
		public bool healTeam;

		/// <summary>
		/// Running total already dealt per target. It is reset on use and on stop, so each
		/// activation starts from zero.
		/// </summary>
		protected int _lastAbsorbedAmount;

		public override void OnUsed()
		{
			_lastAbsorbedAmount = 0;
		}

		public override void OnTicked()
		{
			base.OnTicked();

			// The target total grows with elapsed fraction. With a total of 100 at 0.25 elapsed,
			// the target is 25, and if 20 was dealt before, this tick deals 5.
			int totalAbsorbAmount = Mathf.FloorToInt(_ability.normalizedUseTime * this.totalAbsorbAmount);
			int absorbAmount = totalAbsorbAmount - _lastAbsorbedAmount;
			if (absorbAmount > 0)
			{
				int healAmount = 0;
				for(int i = 0; i < _ability.tankProvider.tanks.Count; ++i)
				{
					Tank target = _ability.tankProvider.tanks[i];

					if(target == null) continue;
					// Null entries and teammates of the user are skipped.
					if(target.IsTeammate(_ability.player)) continue;

					// Each target hit adds the full amount to the heal pool, so draining two tanks
					// by 5 pools 10.
					healAmount += absorbAmount;
					target.Damage(_ability.player, absorbAmount, true);
				}

				// The percentage is applied and the result truncated toward zero. A pool of 10 at
				// 0.5 heals 5, and a pool of 3 at 0.5 heals 1.
				healAmount = (int)(healAmount * absorbPercentage);
				if (healAmount > 0)
				{
					if (!healTeam)
						_ability.player.tank.GiveHealth(_ability.player, healAmount, true);
					else
					{
						// With healTeam set, each player on the user's team gets the full heal
						// amount.
						var teamMates = _ability.player.team.players;
						for (int i = 0; i < teamMates.Count; ++i)
							teamMates [i].tank.GiveHealth (_ability.player, healAmount, true);
					}
				}

				// Only advanced when something was dealt, so ticks that round to no gain carry
				// over into later ticks.
				_lastAbsorbedAmount = totalAbsorbAmount;
			}

		}

		public override void OnStopped()
		{
			_lastAbsorbedAmount = 0;
		}
	}
}

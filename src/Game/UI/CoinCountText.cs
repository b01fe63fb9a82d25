/*
 * Shows the player's coin balance with group separators (format n0, so 12500 becomes "12,500" in
 * an English culture). It refreshes on every progression refresh and once during Awake.
 */
using UnityEngine;
using Game.TankComponents.Progression;

namespace Game.UI
{
	public class CoinCountText : TextAttachment
	{
		protected override void Awake()
		{
			base.Awake();
			
			SocialUserTankUpgradeProgressCollection.progressionCollection.onRefreshed += RefreshCoins;
			RefreshCoins();
		}
		
		protected void OnDestroy()
		{
			SocialUserTankUpgradeProgressCollection.progressionCollection.onRefreshed -= RefreshCoins;
		}
		
		public void GetMore()
		{
		}
		
		protected void RefreshCoins()
		{
			text = string.Format("{0:n0}", SocialUserTankUpgradeProgressCollection.progressionCollection.coins);
		}
	}
}

/*
 * Text showing the progression collection's gem count, set at Awake and again each time that
 * collection raises onRefreshed.
 */
using Game.TankComponents.Progression;

namespace Game.UI
{
	public class GemCountText : TextAttachment
	{
		protected override void Awake()
		{
			base.Awake();

			SocialUserTankUpgradeProgressCollection.progressionCollection.onRefreshed += RefreshGems;
			RefreshGems();
		}

		protected void OnDestroy()
		{
			SocialUserTankUpgradeProgressCollection.progressionCollection.onRefreshed -= RefreshGems;
		}

		public void GetMore()
		{

		}

		protected void RefreshGems()
		{
			// "{0:n0}" adds group separators and no decimals, so 12345 appears as "12,345" in a
			// culture that groups with commas.
			text = string.Format("{0:n0}", SocialUserTankUpgradeProgressCollection.progressionCollection.gems);
		}
	}
}

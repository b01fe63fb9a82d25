/*
 * Fills a reward card with the tank's image, an "xN" count shown only when N is above zero, and
 * the new-tank badge.
 */
using UnityEngine;
using Game.TankComponents.Settings;

namespace Game.UI
{
	public class ChestOpenTankCard : ChestOpenCard
	{
		public SpriteRenderer tankImageSprite;
		public TextMesh countText;
		public GameObject newIndicator;
		
		public void SetTank(Tank tank, int count, bool tankIsNew)
		{
			tankImageSprite.sprite = tank.tankImage;
			countText.text = "x" + count;
			countText.gameObject.SetActive(count > 0);
			newIndicator.SetActive(tankIsNew);
		}
	}
}

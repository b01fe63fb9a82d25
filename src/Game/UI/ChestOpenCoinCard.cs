/*
 * Chest-opening card whose text mesh shows a plain integer coin amount.
 */
using UnityEngine;

namespace Game.UI
{
	public class ChestOpenCoinCard : ChestOpenCard
	{
		public TextMesh amountText;

		// Methods
		public void SetCoinAmount(int amount) {
			this.amountText.text = amount.ToString();
		}
	}

}

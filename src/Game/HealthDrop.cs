/*
 * Splits a health amount into pickups worth healthDropIncrement each; 47 health at 10 per item
 * rounds 4.7 to 5 items of 10.
 */
using UnityEngine;

namespace Game
{
	public class HealthDrop : ItemDrop<HealthDropItem>
	{
		[Space]
		[Header("Health Settings")]
		public int healthDropIncrement;

		public void Drop(int health)
		{
			DropItemsOnSpawn(Mathf.RoundToInt((float)health / (float)healthDropIncrement));
		}

		protected override void ConfigureDroppedItem(HealthDropItem droppedItem)
		{
			droppedItem.SetHealth(healthDropIncrement);
		}
	}
}

/*
 * Splits a resource amount into pickups worth resourceDropIncrement each; 25 resources at 10 per
 * item rounds 2.5 to 2 items, because Mathf.RoundToInt rounds halves to even.
 */
using UnityEngine;

namespace Game
{
	public class ResourceDrop : ItemDrop<ResourceDropItem>
	{
		[Space]
		[Header("Resource Settings")]
		public int resourceDropIncrement;

		public void Drop(int resources)
		{
			DropItemsOnSpawn(Mathf.RoundToInt((float)resources / (float)resourceDropIncrement));
		}

		protected override void ConfigureDroppedItem(ResourceDropItem droppedItem)
		{
			droppedItem.SetResources(resourceDropIncrement);
		}
	}
}

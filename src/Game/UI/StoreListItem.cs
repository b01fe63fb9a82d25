/*
 * Base store entry that caches its RectTransform in Awake so that category layout code can parent
 * and position it.
 */
using UnityEngine;

namespace Game.UI
{
	public class StoreListItem : MonoBehaviour
	{
		// Properties
		public RectTransform transform { get; private set; }

		// Methods
		protected virtual void Awake() {
			this.transform = this.GetComponent<RectTransform>();
		}
	}
}

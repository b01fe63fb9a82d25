/*
 * Shows level plus one stars centered in the rect, spaced by the rect width divided by the star
 * count.
 */
using UnityEngine;

namespace Game.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class TankInfoStars : MonoBehaviour
	{
		public RectTransform[] stars;
		protected RectTransform _rectTransform;
		protected float _starSpacing;
		protected int _level;

		protected void Awake() {
			this._rectTransform = GetComponent<RectTransform>();
			// Spacing is fixed at Awake, so later rect resizes don't change it.
			this._starSpacing = this._rectTransform.rect.width / this.stars.Length;
			// -1 makes the first UpdateStars call always lay the stars out.
			this._level = -1;
		}

		public void UpdateStars(int level) {
			if (this._level == level) return;
			this._level = level;
			// For example, level 2 with spacing 30 gives minX -30 and stars at -30, 0 and 30;
			// level 0 shows one star at 0.
			float minX = -this._starSpacing * this._level * 0.5f;
			for (int i = 0; i < this.stars.Length; i++) {
				if (i <= this._level) {
					this.stars[i].gameObject.SetActive(true);
					this.stars[i].localPosition = new Vector3(minX + (i * this._starSpacing), 0, 0);
				} else {
					this.stars[i].gameObject.SetActive(false);
				}
			}
		}
	}

}

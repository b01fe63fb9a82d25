/*
 * Asks the player for a review after chest openings. Each finished chest opening adds one to a
 * count saved in PlayerPrefs. The popup is shown only when the count becomes exactly 2, so it does
 * not come back on later openings. Choosing "enjoying" uses the native review request when one is
 * available, and otherwise shows a second prompt that opens the store page.
 */
using UnityEngine;

namespace Game.UI
{
	public class ReviewPopup : MonoBehaviour
	{
		// Fields
		protected const string openedChestsKey = "reviewPopupOpenedChests";
		
		public TweenVisibleBase background;
		public TweenVisibleBase popup;
		public TweenVisibleBase reviewPrompt;
		
		// Methods
		protected void Awake() {
			ChestOpenMenu.onFinishOpenChest += new System.Action(this.OnFinishOpenChest);
		}

		protected void OnDestroy() {
			ChestOpenMenu.onFinishOpenChest -= new System.Action(this.OnFinishOpenChest);
		}

		public void OnEnjoyingClicked() {
			if (NativeReviewRequest.UseNativeReviewRequest()) {
				NativeReviewRequest.RequestReview();
				this.Hide();
				return;
			}
			this.reviewPrompt.Show();
		}

		public void OnReviewClicked() {
			NativeReviewRequest.OpenReviewPage("YOUR_APP_STORE_ID", "com.telrinex.tankparty");
			this.Hide();
		}

		public void Hide() {
			this.background.Hide();
		}

		private void OnFinishOpenChest() {
			var count = PlayerPrefs.GetInt(ReviewPopup.openedChestsKey, 0);
			count ++;
			PlayerPrefs.SetInt(ReviewPopup.openedChestsKey, count);
			// Testing for equality rather than at least 2 means the popup appears only once for
			// the stored count.
			if (count == 2) {
				this.background.Show();
				this.popup.Show();
			}
		}
	}
}

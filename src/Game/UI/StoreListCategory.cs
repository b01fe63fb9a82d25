/*
 * One scroll-list entry for a store category. On refresh it has the category lay out its items
 * under this transform, sets the title, and shows the countdown only for timed categories. While
 * the countdown is visible, it is updated every frame from the category's remaining time.
 */
using Game.TankComponents.Progression;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;
using TMPro;

namespace Game.UI
{
	public class StoreListCategory : global::UI.ScrollListElement<StoreListCategorySettings>, ILocalizedObject
	{
		// Fields
		public TextMeshProUGUI title;
		public global::UI.DateTime expirationTime;
		public LocalizedString expirationTimePrefix;

		// Methods
		protected void Update() {
			if (this.expirationTime.gameObject.activeSelf) {
				this.expirationTime.UpdateTime(this.item.timeRemaining);
			}
		}

		public override void Refresh(int listIndex) {
			base.Refresh(listIndex);
			this.item.Layout(this.transform);
			this.title.text = this.item.title;
			this.expirationTime.gameObject.SetActive(this.item.timed);
			this.expirationTime.SetPrefix(this.expirationTimePrefix.text + " ");
		}

		public void LogTerms (Dictionary<string, string> terms) {
			this.expirationTimePrefix.LogTerms (terms);
		}
	}
}

/*
 * A store category for the day's tank offers. It is always timed, counting down to the tank
 * store's expiration, and is hidden when the store has no tank items. Layout keeps a pool of tank
 * item instances the same length as the store's tank list, refreshes each with its offer by index,
 * and arranges them in one row with 40 units of side padding. The title is localized with an
 * English fallback.
 */
using Game.TankComponents.Progression;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.UI
{
	public class StoreListCategorySettingsTanks : StoreListCategorySettings
	{
		// Fields
		private const string _title = "Today's Tanks";
  		private const string _titleKey = "TODAYS_TANKS";
		private StoreListItemTank _storeItemPrefab;
		private List<StoreListItem> _items;
		private Rect _storeItemRect;

		// Properties
		public static void LogTerms(Dictionary<string, string> terms) {
			StoreListCategorySettings.AddTermKey(terms, StoreListCategorySettingsTanks._titleKey, StoreListCategorySettingsTanks._title);
		}

		public override string title { 
			get { 
				var title = SingletonScriptableObject<Localization>.instance [StoreListCategorySettingsTanks._titleKey];

				if (string.IsNullOrEmpty (title)) {
					return StoreListCategorySettingsTanks._title;
				} else {
					return title;
				}
			} 
		}
		public override bool timed { get { return true; } }
		public override TimeSpan timeRemaining { get { return SocialUserTankUpgradeProgressCollection.store.tankStoreExpirationCountdown; } }
		public override bool shouldCreateEntry => SocialUserTankUpgradeProgressCollection.store.tankStoreItems.Count > 0;
		
		public StoreListCategorySettingsTanks(StoreListItemTank storeItemPrefab) {
			this._storeItemPrefab = storeItemPrefab;
			this._storeItemRect = storeItemPrefab.GetComponent<RectTransform>().rect;
			this._items = new List<StoreListItem>();
		}

		public override void Layout(RectTransform parent) {
			// Existing instances are reused, new ones are added at the end and surplus ones are
			// destroyed from the end. For example, 4 pooled items and 2 offers destroys the last
			// 2.
			while (this._items.Count < SocialUserTankUpgradeProgressCollection.store.tankStoreItems.Count) {
				var item = UnityEngine.Object.Instantiate<StoreListItemTank>(this._storeItemPrefab);
				this._items.Add(item);
			}
			while (this._items.Count > SocialUserTankUpgradeProgressCollection.store.tankStoreItems.Count) {
				GameObject.Destroy(this._items[this._items.Count - 1].gameObject);
				this._items.RemoveAt(this._items.Count - 1);
			}
			for (var i = 0; i < this._items.Count; i ++) {
				(this._items[i] as StoreListItemTank).Refresh(SocialUserTankUpgradeProgressCollection.store.tankStoreItems[i], i);
			}
			this.Layout (parent, this._items, this._storeItemRect, 1, 40);
		}
	}
}

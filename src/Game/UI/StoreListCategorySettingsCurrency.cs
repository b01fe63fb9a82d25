/*
 * A store category for one currency, coins or gems, chosen at construction. Layout grows or
 * shrinks a pool of instantiated item prefabs to the length of the store's matching list,
 * refreshes each item with its currency, then arranges them in a single row. The title is
 * localized with an English fallback. The category is never timed and is hidden when its list is
 * empty.
 */
using Game.TankComponents.Progression;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.UI
{
	public class StoreListCategorySettingsCurrency : StoreListCategorySettings
	{
		// Fields
		public const string _coinsTitle = "Coins";
  		public const string _gemsTitle = "Gems";
		public const string _coinsTitleKey = "COINS";
		public const string _gemsTitleKey = "GEMS";
		private StoreListItem _storeItemPrefab;
		private List<StoreListItem> _items;
		private Rect _storeItemRect;
		private StoreListCategoryCurrencyType _type;

		// Properties
		public static void LogTerms(Dictionary<string, string> terms) {
			StoreListCategorySettings.AddTermKey(terms, StoreListCategorySettingsCurrency._coinsTitleKey, StoreListCategorySettingsCurrency._coinsTitle);
			StoreListCategorySettings.AddTermKey(terms, StoreListCategorySettingsCurrency._gemsTitleKey, StoreListCategorySettingsCurrency._gemsTitle);
		}

		public override string title { 
			get { 
				string key;
				string standard;

				if (this._type == StoreListCategoryCurrencyType.Coins) {
					 key = StoreListCategorySettingsCurrency._coinsTitleKey;
					 standard = StoreListCategorySettingsCurrency._coinsTitle;
				}
				else {
					 key = StoreListCategorySettingsCurrency._gemsTitleKey;
					 standard = StoreListCategorySettingsCurrency._gemsTitle;
				}

				var name = SingletonScriptableObject<Localization>.instance [key];

				// Uses the built-in English title when localization has no text for the key.
				if (string.IsNullOrEmpty (name)) {
					return standard;
				} else {
					return name;
				}
			} 
		}
		public override bool timed { get { return false; } }
		public override TimeSpan timeRemaining { get { return default(TimeSpan); } }
		public override bool shouldCreateEntry => this.currencies.Count > 0;
		public List<StoreItemCurrency> currencies {
			get {
				// Any type other than Coins reads the gem list.
				if (this._type == StoreListCategoryCurrencyType.Coins) {
					return SocialUserTankUpgradeProgressCollection.store.coinStoreItems;
				}
				return SocialUserTankUpgradeProgressCollection.store.gemStoreItems;
			}
		}
		public StoreListCategoryCurrencyType type => this._type;

		public StoreListCategorySettingsCurrency(StoreListItem storeItemPrefab, StoreListCategoryCurrencyType type) {
			this._storeItemPrefab = storeItemPrefab;
			// The prefab's rect is read once and reused as the cell size for every Layout call.
			this._storeItemRect = storeItemPrefab.GetComponent<RectTransform>().rect;
			this._type = type;
			this._items = new List<StoreListItem>();
		}

		public override void Layout(RectTransform parent) {
			var currencies = this.currencies;
			// Pooled instances are reused, and only the difference is created or destroyed from
			// the end. For example, 3 items and 5 currencies creates 2 more.
			while (this._items.Count < currencies.Count) {
				this._items.Add(UnityEngine.Object.Instantiate<StoreListItem>(this._storeItemPrefab));
			}
			while (this._items.Count > currencies.Count) {
				GameObject.Destroy(this._items[this._items.Count - 1].gameObject);
				this._items.RemoveAt(this._items.Count - 1);
			}
			// The as-cast gives null for any item that is not a StoreListItemCurrency, and that
			// item then fails at Refresh.
			for (var i = 0; i < this._items.Count; i ++) {
				(this._items[i] as StoreListItemCurrency).Refresh(currencies[i], this._type, i);
			}
			// Lays the items out in one row with 40 units of padding on each side.
			this.Layout (parent, this._items, this._storeItemRect, 1, 40);
		}
	}
}

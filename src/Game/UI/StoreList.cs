/*
 * A horizontal scroll list of store categories in a fixed order: tanks, then gems, then coins. It
 * refreshes whenever the store's coin, gem or tank items or the tank progression refresh.
 * Categories with nothing to show get no entry, and both the element count and entry creation use
 * that same test. Gem and coin navigation scroll the list to the matching category.
 */
using Game.TankComponents.Progression;
using System.Collections.Generic;
using UnityEngine;
using UI;

namespace Game.UI
{
	public class StoreList : ScrollList<StoreListCategorySettings>, ILocalizedObject
	{
		// Fields
		public StoreListItemCurrency currencyItemPrefab;
		public StoreListItemTank tankItemPrefab;
		
		// Properties
		public RectTransform transform { get; private set; }

		// Methods
		protected override void Awake() {
			// The categories and the cached transform are set up before base.Awake, so the base
			// setup already sees all three categories in this order.
			this.items = new List<StoreListCategorySettings> { 
				new StoreListCategorySettingsTanks(this.tankItemPrefab),
				new StoreListCategorySettingsCurrency(this.currencyItemPrefab, StoreListCategoryCurrencyType.Gems), 
				new StoreListCategorySettingsCurrency(this.currencyItemPrefab, StoreListCategoryCurrencyType.Coins) 
			};
			
			SocialUserTankUpgradeProgressCollection.store.onCoinStoreItemsRefreshed += new System.Action(this.Refresh);
			SocialUserTankUpgradeProgressCollection.store.onGemStoreItemsRefreshed += new System.Action(this.Refresh);
			SocialUserTankUpgradeProgressCollection.store.onTankStoreItemsRefreshed += new System.Action(this.Refresh);
			SocialUserTankUpgradeProgressCollection.progressionCollection.onRefreshed += new System.Action(this.Refresh);
			this.transform = this.GetComponent<RectTransform>();

			base.Awake();
		}

		protected void OnDestroy() {
			SocialUserTankUpgradeProgressCollection.store.onCoinStoreItemsRefreshed -= new System.Action(this.Refresh);
			SocialUserTankUpgradeProgressCollection.store.onGemStoreItemsRefreshed -= new System.Action(this.Refresh);
			SocialUserTankUpgradeProgressCollection.store.onTankStoreItemsRefreshed -= new System.Action(this.Refresh);
			SocialUserTankUpgradeProgressCollection.progressionCollection.onRefreshed -= new System.Action(this.Refresh);
		}

		public void NavigateToGems() {
			this.NavigateToCurrency(StoreListCategoryCurrencyType.Gems);
		}

		public void NavigateToCoins() {
			this.NavigateToCurrency(StoreListCategoryCurrencyType.Coins);
		}

		public void LogTerms (Dictionary<string, string> terms) {
			StoreListCategorySettingsTanks.LogTerms (terms);
			StoreListCategorySettingsCurrency.LogTerms (terms);
		}

		protected override bool ShouldCreateEntryForElement(StoreListCategorySettings element) {
			return element.shouldCreateEntry;
		}

		/// <summary>
		/// Must count the same categories that ShouldCreateEntryForElement accepts. For example,
		/// with no tanks on offer but gems and coins present, the count is 2.
		/// </summary>
		protected override int GetTargetElementCount() {
			var count = 0;
			for (var i = 0; i < this.items.Count; i ++) {
				if (this.items[i].shouldCreateEntry) {
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// The first pass turns the category into an index among shown entries only, so with the
		/// tank category empty, gems is 0 and coins is 1. The second pass walks the active list
		/// elements in order to reach that index.
		/// </summary>
		protected void NavigateToCurrency(StoreListCategoryCurrencyType currencyType) {
			
			// Find index of first item of target currency type.
			var itemIndex = 0;
			var targetIndex = -1;
			for (var i = 0; i < this.items.Count; i ++) {
				if (this.items[i].shouldCreateEntry) {

					var currencySettings = this.items[i] as StoreListCategorySettingsCurrency;
					if (currencySettings != null && currencySettings.type == currencyType) {
						targetIndex = itemIndex;
						break;
					}
					itemIndex ++;
				}
			}
			
			if (targetIndex < 0) {
				// No item of target type.
				return;
			}

			// The scrollable distance is content width minus visible width. For example, content
			// 1200 and view 400 give 800, and an element at x 500 with width 200 and scale 1 gives
			// (500 - 200 + 100) / 800 = 0.5. If no active element reaches the index, the list
			// scrolls to 0.
			var scrollWidth = this._scrollArea.rect.width - this.transform.rect.width;
			var navigateTo = 0f;
			itemIndex = 0;
			var listItem = this._listElementRecycler.firstActiveNode;
			while (listItem != null) {
				
				if (itemIndex == targetIndex) {
					var halfContainerSize = this.transform.rect.width * 0.5f;
					var halfElementSize = listItem.Value.transform.rect.width * 0.5f * listItem.Value.transform.localScale.x;
					navigateTo = Mathf.Clamp((listItem.Value.transform.anchoredPosition.x - halfContainerSize + (halfContainerSize - halfElementSize)) / scrollWidth, 0f, 1f);
					break;
				}

				listItem = listItem.Next;
				itemIndex ++;
			}

			this._scrollRect.horizontalNormalizedPosition = navigateTo;
		}
	}
}

/*
 * Plays the engram opening sequence: engram models are created from the inventory, dropped into a
 * grid inside engramArea, opened by click to reveal tank or coin cards, and cleared when the
 * player continues. An opening starts either from OpenEngrams, which drops the models and offers a
 * doubling prompt before any request, or from the inventory's begin event. The inventory's result
 * event then trims or extends the models to the result's item count. _engrams and
 * _openResult.items match by index, so engram i reveals item i. The static openingEngrams flag
 * stays true from Show until the background finishes hiding, after which onFinishOpenEngrams
 * fires.
 */
using System;
using System.Collections.Generic;
using UIDesigner;
using UnityEngine;
using UnityEngine.UI;
using Game.Ads;
using Game.Drops;
using Game.TankComponents.Progression;
using Game.TankComponents.Settings;
using BackendPlatform.ClientModels;

namespace Game.UI
{
	public class EngramOpenMenu : MonoBehaviour
	{
		/// <summary>
		/// Raised after the closing background tween finishes and the menu has deactivated itself.
		/// </summary>
		public static Action onFinishOpenEngrams;

		[Header("Display Settings")]
		public Camera engramOpenCamera;
		public TweenVisibleBase background;
		public Rect engramArea;
		public float engramDistance;
		public float engramDropTime;
		public float engramDropDelay;
		public float engramRepositionTime;
		public float engramRepositionDelay;
		public Button continueButton;
		public GameObject tapToContinueText;

		public NewTankPopup newTankPopup;
		public TweenVisibleBase doublePromptBackground;
		public TweenVisibleBase doublePrompt;

		[Header("Cards")]
		public ChestOpenTankCard commonTankCardPrefab;
		public ChestOpenTankCard uncommonTankCardPrefab;
		public ChestOpenTankCard rareTankCardPrefab;
		public ChestOpenCoinCard coinCardPrefab;

		public static bool openingEngrams { get; protected set; }
		public static EngramOpenMenu instance { get; protected set; }

		/// <summary>
		/// Source prefab of each engram made by CreateEngrams, in inventory order;
		/// UpdateDroppedEngrams reuses them when the result holds more items than were created.
		/// </summary>
		protected List<EngramOpenModel> _engramPrefabs;
		protected List<EngramOpenModel> _engrams;
		/// <summary>
		/// Cards spawned as engrams open, destroyed in OnContinue.
		/// </summary>
		protected List<GameObject> _cards;
		protected OpenEngramsResult _openResult;
		/// <summary>
		/// Tanks collected for the first time during this opening, presented by newTankPopup before
		/// closing.
		/// </summary>
		protected List<Tank> _newTanks;
		protected bool _double;

		public new Transform transform { get; protected set; }
		/// <summary>
		/// Listeners are registered before the object deactivates itself, so the inventory events
		/// can later bring it back through Show.
		/// </summary>
		protected void Awake()
		{
			// Caches
			transform = GetComponent<Transform>();

			// Variables
			_engrams = new List<EngramOpenModel>();
			_engramPrefabs = new List<EngramOpenModel>();
			_cards = new List<GameObject>();
			_newTanks = new List<Tank>();

			// Listeners
			SocialUserTankUpgradeProgressCollection.engramInventory.onBeginOpenEngrams += OnBeginOpenEngrams;
			SocialUserTankUpgradeProgressCollection.engramInventory.onOpenEngramsFailed += OnOpenEngramsFailed;
			SocialUserTankUpgradeProgressCollection.engramInventory.onOpenEngrams += OnOpenEngrams;

			// Clean up
			gameObject.SetActive(false);

			instance = this;
		}

		protected void OnDestroy()
		{
			SocialUserTankUpgradeProgressCollection.engramInventory.onBeginOpenEngrams -= OnBeginOpenEngrams;
			SocialUserTankUpgradeProgressCollection.engramInventory.onOpenEngramsFailed -= OnOpenEngramsFailed;
			SocialUserTankUpgradeProgressCollection.engramInventory.onOpenEngrams -= OnOpenEngrams;

			// Clears the static flag so a destroyed menu cannot leave openingEngrams set.
			openingEngrams = false;
		}

		protected void Update()
		{
			// Engram input is ignored while the doubling prompt background is visible.
			if(doublePromptBackground.visible)
				return;

			// Check if the mouse has clicked any of the closed engrams
			var ray = engramOpenCamera.ScreenPointToRay(Input.mousePosition);
			// openCount is rebuilt every frame, so an engram opened in this pass is counted from
			// the next frame.
			var openCount = 0;
			for(var i = 0; i < _engrams.Count; i++)
			{
				if(_engrams[i].opened)
					openCount++;
				else
				{
					RaycastHit hit;

					// Uses each engram's own collider with a 10000-unit ray, so only presses over
					// the model count; engram i reveals result item i.
					if(_engrams[i].collider.enabled && _engrams[i].collider.Raycast(ray, out hit, 10000.0f) && Input.GetMouseButton(0))
					{
						_engrams[i].Open();
						CreateCardsForEngram(_engrams[i].transform.position, _engrams[i].transform.localScale, _openResult.items[i]);
					}
				}
			}

			// If all engrams are open, allow completion
			if(openCount == _engrams.Count && continueButton.enabled == false && newTankPopup.gameObject.activeSelf == false)
			{
				continueButton.enabled = true;
				tapToContinueText.SetActive(true);
			}
		}

		/// <summary>
		/// The prompt finishes hiding before the ad or open request starts, in
		/// OnDoublePromptHidden.
		/// </summary>
		public void OnConfirmDoubleEngrams()
		{
			doublePrompt.Hide(OnDoublePromptHidden);
		}

		public void OnDenyDoubleEngrams()
		{
			doublePrompt.Hide();

			// Declining requests an undoubled opening; doublePromptBackground stays visible until
			// OnOpenEngrams hides it.
			SocialUserTankUpgradeProgressCollection.OpenEngrams(false);
		}

		public void Continue()
		{
			continueButton.enabled = false;
			tapToContinueText.SetActive(false);

			// The popup calls OnContinue when done, so new tanks are shown before the menu closes.
			if(_newTanks.Count > 0)
				newTankPopup.Show(_newTanks, OnContinue);
			else
				OnContinue();
		}

		public void OpenEngrams()
		{
			if(SocialUserTankUpgradeProgressCollection.engramInventory.engrams == 0)
				return;

			// The doubling prompt is offered only when ads are off or a rewarded ad is ready;
			// otherwise an undoubled opening is requested straight away.
			if(AdManager.adsEnabled == false || AdManager.incentivizedAdAvailable)
			{
				Show();

				CreateEngrams();
				var dropTime = DropEngrams();

				// Both prompt tweens receive the total drop time returned by DropEngrams.
				doublePrompt.Show(null, dropTime);
				doublePromptBackground.Show(null, dropTime);
			}
			else
				SocialUserTankUpgradeProgressCollection.OpenEngrams(false);
		}
#region Events
		protected void OnBeginOpenEngrams()
		{
			// When OpenEngrams already showed the menu and built models, the begin event leaves
			// the dropped engrams alone.
			if(!openingEngrams)
			{
				Show();
				CreateEngrams();
			}
		}

		protected void OnOpenEngramsFailed()
		{
			background.Hide(OnBackgroundHidden);
		}

		protected void OnOpenEngrams(OpenEngramsResult result)
		{
			_openResult = result;

			// Surplus models are trimmed before anything is dropped, so the layout uses the
			// result's count.
			CorrectEngramCount();

			// If the prompt was shown, the engrams already dropped and only the count difference
			// is laid out once the background hides; otherwise this is the first drop.
			if(doublePromptBackground.visible)
				doublePromptBackground.Hide(UpdateDroppedEngrams);
			else
				DropEngrams();
		}
#endregion
		protected void Show()
		{
			openingEngrams = true;

			gameObject.SetActive(true);

			continueButton.enabled = false;
			tapToContinueText.SetActive(false);

			background.Show();
		}

		/// <summary>
		/// Rebuilds the models from the inventory, keeping _engramPrefabs parallel to _engrams by
		/// index.
		/// </summary>
		protected void CreateEngrams()
		{
			// Clear any exists
			for(var i = 0; i < _engrams.Count; i++)
				Destroy(_engrams[i].gameObject);
			_engrams.Clear();
			_engramPrefabs.Clear();

			// Add new ones
			for(var i = 0; i < SocialUserTankUpgradeProgressCollection.engramInventory.engrams; i++)
			{
				var prefab = SocialUserTankUpgradeProgressCollection.engramInventory.GetEngram(i).openModel;
				var instance = Instantiate(prefab);

				instance.transform.parent = transform;
				_engrams.Add(instance);
				_engramPrefabs.Add(prefab);
			}
		}

		/// <summary>
		/// Drop delay counts down with index, so the last engram falls first. With 4 engrams, delay
		/// 0.1 and drop time 0.5, the delays are 0.3, 0.2, 0.1, 0 and the return value is 0.9.
		/// </summary>
		protected float DropEngrams()
		{
			// Position them
			var layout = new LayoutParameters(engramArea, engramDistance, _engrams.Count);
			for(var i = 0; i < _engrams.Count; i++)
			{
				// Row-major placement: 5 engrams give 3 columns, so index 4 lands at row 1, column
				// 1.
				var row = i / layout.columns;
				var column = i - row * layout.columns;

				_engrams[i].Drop(layout.start + new Vector3(layout.spacing.x * column, -layout.spacing.y * row), layout.height, engramDropTime, engramDropDelay * (_engrams.Count - i - 1), layout.size);
			}

			return _engrams.Count * engramDropDelay + engramDropTime;
		}

		/// <summary>
		/// Only shrinks, destroying the surplus at the end of the list; a larger result is handled
		/// by UpdateDroppedEngrams.
		/// </summary>
		protected void CorrectEngramCount()
		{
			if(_engrams.Count > _openResult.items.Count)
			{
				for(var i = _openResult.items.Count; i < _engrams.Count; i++)
					Destroy(_engrams[i].gameObject);

				_engrams.RemoveRange(_openResult.items.Count, _engrams.Count - _openResult.items.Count);
			}
		}

		protected void UpdateDroppedEngrams()
		{
			// Nothing to do when the count already matches, including after CorrectEngramCount
			// trimmed the list.
			if(_engrams.Count == _openResult.items.Count)
				return;

			var oldCount = _engrams.Count;
			var layout = new LayoutParameters(engramArea, engramDistance, _openResult.items.Count);

			// Create the new engrams
			for(var i = _engramPrefabs.Count; i < _openResult.items.Count; i++)
			{
				// Extra models reuse the original prefabs from the start, clamped to the last one.
				// With 3 prefabs and 5 items, the extras use prefabs 0 and 1.
				var instance = Instantiate(_engramPrefabs[Mathf.Min(i - _engramPrefabs.Count, _engramPrefabs.Count - 1)]);

				instance.transform.parent = transform;
				_engrams.Add(instance);
			}

			var addedCount = _engrams.Count - oldCount;

			// Reposition the old engrams. Calculations look weird as engrams are repositioned to the back of the queue
			for(var i = 0; i < oldCount; i++)
			{
				// Old engrams move to the cells after the newcomers. With 3 old and 2 added in a
				// 3-column grid, old engram 0 goes to index 2 (row 0, column 2) and old engram 2
				// goes to index 4 (row 1, column 1).
				var index = i + addedCount;
				var row = index / layout.columns;
				var column = index - row * layout.columns;

				_engrams[i].Reposition(layout.start + new Vector3(layout.spacing.x * column, -layout.spacing.y * row), engramRepositionTime, engramRepositionDelay * (oldCount - i - 1), layout.size);
			}

			// Drop the new engrams. Calculations look weird as engrams are repositioned to the front of the queue
			var repositionTime = engramRepositionDelay * oldCount + engramRepositionTime;
			for(var i = oldCount; i < _engrams.Count; i++)
			{
				// Newcomers take the first cells, 0 to addedCount - 1.
				var index = i - oldCount;
				var row = index / layout.columns;
				var column = index - row * layout.columns;

				_engrams[i].Drop(layout.start + new Vector3(layout.spacing.x * column, -layout.spacing.y * row), layout.height, engramDropTime, repositionTime + engramDropDelay * (addedCount - index - 1), layout.size);
			}
		}

		protected void OnContinue()
		{
			// Empties engrams, cards and new tanks before the background fades, so the next
			// opening starts from empty lists.
			for(var i = 0; i < _engrams.Count; i++)
				Destroy(_engrams[i].gameObject);
			_engrams.Clear();

			for(var i = 0; i < _cards.Count; i++)
				Destroy(_cards[i].gameObject);
			_cards.Clear();
			_newTanks.Clear();

			background.Hide(OnBackgroundHidden);
		}

		protected void OnDoublePromptHidden()
		{
			// Without a ready rewarded ad, doubling is requested as though an ad had succeeded.
			if(AdManager.adsEnabled && AdManager.incentivizedAdAvailable)
				AdManager.ShowIncentivizedAd(OnAdShown);
			else
				OnAdShown(true);
		}

		protected void OnBackgroundHidden()
		{
			openingEngrams = false;
			gameObject.SetActive(false);

			if(onFinishOpenEngrams != null)
				onFinishOpenEngrams();
		}

		/// <summary>
		/// An item with tanks shows a card for its first tank only; any other item shows a coin
		/// card. Each card sits at the engram and takes its scale componentwise.
		/// </summary>
		protected void CreateCardsForEngram(Vector3 position, Vector3 scale, OpenEngramsResultItem item)
		{
			if(item.tanks.Count > 0)
			{
				ChestOpenTankCard prefab;

				// Every rarity other than Common and Uncommon uses the rare card.
				switch(item.tanks[0].tank.rarity)
				{
					case TankRarity.Common:
						prefab = commonTankCardPrefab;
						break;

					case TankRarity.Uncommon:
						prefab = uncommonTankCardPrefab;
						break;

					default:
						prefab = rareTankCardPrefab;
						break;
				}

				var card = Instantiate(prefab);
				var progress = SocialUserTankUpgradeProgressCollection.progressionCollection[item.tanks[0].tank];
				// A tank is new when its whole collected count equals this item's amount and it
				// has no upgrades, e.g. a count of 2 after receiving 2.
				var isNew = progress.collectionCount == item.tanks[0].amount && progress.upgradeLevel == 0;
				var localScale = card.transform.localScale;

				card.transform.position = position;
				card.transform.localScale = new Vector3(localScale.x * scale.x, localScale.y * scale.y, localScale.z * scale.z);
				card.SetTank(item.tanks[0].tank, item.tanks[0].amount, isNew);
				_cards.Add(card.gameObject);

				if(isNew)
					_newTanks.Add(item.tanks[0].tank);
			}
			else
			{
				var card = Instantiate(coinCardPrefab);
				var localScale = card.transform.localScale;

				card.transform.position = position;
				card.transform.localScale = new Vector3(localScale.x * scale.x, localScale.y * scale.y, localScale.z * scale.z);
				card.SetCoinAmount(item.coins);
				_cards.Add(card.gameObject);
			}
		}

		protected void OnAdShown(bool success)
		{
			SocialUserTankUpgradeProgressCollection.OpenEngrams(success);
		}

		/// <summary>
		/// Near-square grid with columns = ceil(sqrt(count)). For 5 items in a 6 by 4 area this
		/// gives 3 columns, 2 rows, spacing (2, 2), a first cell centre at (xMin + 1, yMax - 1),
		/// size 2 and drop height 4 + 2 * 2 = 8.
		/// </summary>
		private struct LayoutParameters
		{
			public int columns;
			public int rows;
			public Vector2 spacing;
			public Vector3 start;
			public float size;
			public float height;

			public LayoutParameters(Rect area, float distance, int count)
			{
				columns = Mathf.CeilToInt(Mathf.Sqrt(count));
				rows = Mathf.CeilToInt((float)count / columns);
				spacing = new Vector2(area.width / columns, area.height / rows);
				start = new Vector3(area.xMin + spacing.x * 0.5f, area.yMax - spacing.y * 0.5f, distance);
				size = Mathf.Min(spacing.x, spacing.y);
				height = area.height + size * 2.0f;
			}
		}

		/// <summary>
		/// Draws engramArea in the menu's local space at engramDistance, for placing it in the
		/// editor.
		/// </summary>
		protected void OnDrawGizmos()
		{
			Gizmos.matrix = GetComponent<Transform>().localToWorldMatrix;
			Gizmos.DrawWireCube(new Vector3(engramArea.center.x, engramArea.center.y, engramDistance), engramArea.size);
		}
	}
}

/*
 * Runs the full-screen reward reveal for chest opens and starter-pack purchases. Begin, failure
 * and success events from the chest inventory, daily chests and store show the menu and a waiting
 * indicator. On success it builds one card per reward, plays the chest animation through
 * ChestOpenSequence, and then fans the cards out with a tween that recomputes each card's matrix
 * every frame. Continue leads to the new-tank popup when any tank is new, then hides the
 * background, destroys the cards and chest model, and clears openingChest. A starter pack is
 * turned into chest contents and sent down the same path after half a second.
 */
using UnityEngine;
using UnityEngine.UI;
using BackendPlatform.ClientModels;
using System.Collections;
using System.Collections.Generic;
using Game.Drops;
using Game.TankComponents.Settings;
using Game.TankComponents.Progression;
using TweenEasing;

namespace Game.UI
{
	public class ChestOpenMenu : MonoBehaviour
	{
		/// <summary>
		/// Static hooks raised when a reveal starts and after it fully ends, so other UI can react
		/// without a reference to this menu.
		/// </summary>
		public static System.Action onBeginOpenChest;
		public static System.Action onFinishOpenChest;
		
		[Header("Sequence Settings")]
		public TweenVisibleBase background;
		public ChestOpenSequence chestOpenSequence;
		public Camera sequenceCamera;
		public Transform cardsParent;
		public NewTankPopup newTankPopup;
		public Button continueButton;
		public GameObject tapToContinueText;
		public GameObject waitingIndicator;
		[Header("Card Settings")]
		public ChestOpenTankCard commonTankCardPrefab;
		public ChestOpenTankCard uncommonTankCardPrefab;
		public ChestOpenTankCard rareTankCardPrefab;
		public ChestOpenTankCard vipTankCardPrefab;
		public ChestOpenCoinCard coinCardPrefab;
		public ChestOpenCoinCard gemsCardPrefab;
		[Header("Fan Settings")]
		public float cardFanDuration;
		public float cardScaleDuration;
		public float cardsScreenWidth;
		public float cardsAngle;
		public float cardsScreenDistance;
		public float cardsDepthSpacing;
		public int minCardSpacingSubdivisions;
		
		/// <summary>
		/// True from the start of a reveal until the background finishes hiding or the menu is
		/// destroyed; static, so any code can read it.
		/// </summary>
		public static bool openingChest { get; private set; }
		
		protected float _cardsScreenHeight;
		
		/// <summary>
		/// Holds one matrix per entry in _cards, with the same index; UpdateCardTransformMatrices
		/// resizes it to match.
		/// </summary>
		protected List<Matrix4x4> _cardTransformMatrices;
		protected List<ChestOpenCard> _cards;
		/// <summary>
		/// Filled by OnOpenChest and read by OnContinueClicked to decide whether the new-tank popup
		/// is shown.
		/// </summary>
		protected List<Tank> _newTanks;
		
		/// <summary>
		/// The starter-pack events reuse the begin and failure handlers, so a purchase looks like a
		/// chest open. The menu hides itself after subscribing, and the handlers stay registered
		/// while it is inactive so they can reactivate it.
		/// </summary>
		protected void Awake()
		{
			SocialUserTankUpgradeProgressCollection.chestInventory.onBeginOpenChest += OnBeginOpenChest;
			SocialUserTankUpgradeProgressCollection.chestInventory.onOpenChestFailed += OnOpenChestFailed;
			SocialUserTankUpgradeProgressCollection.chestInventory.onOpenChest += OnOpenChest;
			
			SocialUserTankUpgradeProgressCollection.dailyChests.onBeginOpenChest += OnBeginOpenChest;
			SocialUserTankUpgradeProgressCollection.dailyChests.onOpenChestFailed += OnOpenChestFailed;
			SocialUserTankUpgradeProgressCollection.dailyChests.onOpenChest += OnOpenChest;
			
			SocialUserTankUpgradeProgressCollection.store.onBeginPurchaseStoreItemStarterPack += OnBeginOpenChest;
			SocialUserTankUpgradeProgressCollection.store.onPurchaseStoreItemStarterPackFailed += OnOpenChestFailed;
			SocialUserTankUpgradeProgressCollection.store.onPurchaseStoreItemStarterPack += OnPurchaseStarterPack;
			
			_cardTransformMatrices = new List<Matrix4x4>();
			_cards = new List<ChestOpenCard>();
			_newTanks = new List<Tank>();
			
			continueButton.enabled = false;
			tapToContinueText.gameObject.SetActive(false);
			gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Mirrors every subscription made in Awake and resets the static flag, so openingChest
		/// does not stay true if the menu is destroyed mid-reveal.
		/// </summary>
		protected void OnDestroy()
		{
			SocialUserTankUpgradeProgressCollection.chestInventory.onBeginOpenChest -= OnBeginOpenChest;
			SocialUserTankUpgradeProgressCollection.chestInventory.onOpenChestFailed -= OnOpenChestFailed;
			SocialUserTankUpgradeProgressCollection.chestInventory.onOpenChest -= OnOpenChest;
			
			SocialUserTankUpgradeProgressCollection.dailyChests.onBeginOpenChest -= OnBeginOpenChest;
			SocialUserTankUpgradeProgressCollection.dailyChests.onOpenChestFailed -= OnOpenChestFailed;
			SocialUserTankUpgradeProgressCollection.dailyChests.onOpenChest -= OnOpenChest;
			
			SocialUserTankUpgradeProgressCollection.store.onBeginPurchaseStoreItemStarterPack -= OnBeginOpenChest;
			SocialUserTankUpgradeProgressCollection.store.onPurchaseStoreItemStarterPackFailed -= OnOpenChestFailed;
			SocialUserTankUpgradeProgressCollection.store.onPurchaseStoreItemStarterPack -= OnPurchaseStarterPack;
			
			openingChest = false;
		}
		
		/// <summary>
		/// The button is disabled first so a second tap cannot show the popup or close the menu
		/// twice.
		/// </summary>
		public void OnContinueClicked()
		{
			continueButton.enabled = false;
			tapToContinueText.SetActive(false);
			
			if (_newTanks.Count > 0)
			{
				newTankPopup.Show(_newTanks, OnClosed);
			}
			else
			{
				OnClosed();
			}
		}
		
		/// <summary>
		/// Runs while the request is pending; the waiting indicator stays up until OnOpenChest or
		/// OnOpenChestFailed.
		/// </summary>
		protected void OnBeginOpenChest()
		{
			gameObject.SetActive(true);
			chestOpenSequence.gameObject.SetActive(true);
			
			background.Show();
			waitingIndicator.SetActive(true);
			
			openingChest = true;
			
			if (onBeginOpenChest != null)
			{
				onBeginOpenChest();
			}
		}
		
		/// <summary>
		/// Cleanup after a failure finishes in OnBackgroundHidden once the hide tween completes.
		/// </summary>
		protected void OnOpenChestFailed()
		{
			background.Hide(OnBackgroundHidden);
			waitingIndicator.SetActive(false);
		}
		
		/// <summary>
		/// Cards are added coins first, then gems, then tanks in result order; the list index
		/// becomes the fan position, so index 0 sits leftmost and frontmost.
		/// </summary>
		protected void OnOpenChest(Chest chest, OpenChestResultChestContents contents)
		{
			waitingIndicator.SetActive(false);
			
			_cards.Clear();
			_newTanks.Clear();
			
			background.visible = true;
			
			if (contents.coins > 0)
			{
				ChestOpenCoinCard coinCard = GameObject.Instantiate(coinCardPrefab);
				coinCard.SetCoinAmount(contents.coins);
				coinCard.transform.SetParent(cardsParent);
				_cards.Add(coinCard);
			}
			
			if (contents.gems > 0)
			{
				ChestOpenCoinCard gemsCard = GameObject.Instantiate(gemsCardPrefab);
				gemsCard.SetCoinAmount(contents.gems);
				gemsCard.transform.SetParent(cardsParent);
				_cards.Add(gemsCard);
			}
			
			for (int i = 0; i < contents.tanks.Count; i++)
			{
				ChestOpenTankCard card;
				switch (contents.tanks[i].tank.rarity)
				{
					case TankRarity.Common:
						card = GameObject.Instantiate(commonTankCardPrefab);
						break;
					case TankRarity.Uncommon:
						card = GameObject.Instantiate(uncommonTankCardPrefab);
						break;
					case TankRarity.Rare:
						card = GameObject.Instantiate(rareTankCardPrefab);
						break;
					case TankRarity.VIP:
						card = GameObject.Instantiate(vipTankCardPrefab);
						break;
					// A rarity with no prefab produces no card and is never counted as new.
					default:
						card = null;
						break;
				}
				
				if (card != null)
				{
					// Check if the tank is new
					TankUpgradeProgress progress = SocialUserTankUpgradeProgressCollection.progressionCollection[contents.tanks[i].tank];
					bool isNew = (progress.collectionCount == contents.tanks[i].amount && progress.upgradeLevel == 0);
					if (isNew) { _newTanks.Add(contents.tanks[i].tank); }
					card.SetTank(contents.tanks[i].tank, contents.tanks[i].amount, isNew);
					card.transform.SetParent(cardsParent);
					_cards.Add(card);
				}
			}
			
			// Centres the card group in front of the sequence camera at cardsScreenDistance. The
			// layout uses time 0.01 rather than 0 because at 0 the fan angle is zero and radius =
			// width / sin(0) gives 0/0.
			cardsParent.position = sequenceCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, cardsScreenDistance));
			UpdateCardPositions(cardsParent, 0.01f);
			
			// The group stays collapsed and hidden until the chest model finishes opening.
			cardsParent.localScale = new Vector3(0f, 0f, 1f);
			cardsParent.gameObject.SetActive(false);
			
			chestOpenSequence.Show(chest, OnChestOpened);
		}
		
		protected void OnPurchaseStarterPack(StoreItemStarterPack starterPack)
		{
			StartCoroutine(DelayedShowStarterPack(starterPack));
		}
		
		/// <summary>
		/// The scale tween and the fan tween run together. Back.EaseOut overshoots past 1, which is
		/// why the layout uses LerpUnclamped; the cards briefly spread wider than cardsAngle before
		/// settling.
		/// </summary>
		protected void OnChestOpened()
		{
			cardsParent.gameObject.SetActive(true);
			Tweening.instance.ScaleTo(cardsParent, cardScaleDuration, Vector3.one, 0f, TweenEasing.Quadratic.EaseOut, false, false);
			// Fan them out
			Tweening.instance.CustomAction(cardsParent, cardFanDuration, UpdateCardPositions, 0f, Back.EaseOut, false).SetCompletionHandler(OnCardsFanned);
		}
		
		/// <summary>
		/// Cards and the chest model are destroyed at once, and the rest of the teardown waits for
		/// the background hide callback.
		/// </summary>
		protected void OnClosed()
		{
			background.Hide(OnBackgroundHidden);
			for (int i = 0; i < _cards.Count; i++)
			{
				Destroy(_cards[i].gameObject);
			}
			chestOpenSequence.Hide();
		}
		
		/// <summary>
		/// Recomputes the layout for the tween progress `time` and copies each matrix's translation
		/// and rotation into the matching card's local transform under cardsParent.
		/// </summary>
		protected void UpdateCardPositions(Transform transform, float time)
		{
			UpdateCardTransformMatrices(_cards.Count, time);
			for (int i = 0; i < _cards.Count; i++)
			{
				_cards[i].transform.localPosition = _cardTransformMatrices[i].MultiplyPoint(Vector3.zero);
				_cards[i].transform.localRotation = _cardTransformMatrices[i].rotation;
			}
		}
		
		/// <summary>
		/// Lays the cards on a circular arc. `width` is the half-width of the camera view at
		/// cardsScreenDistance, scaled by cardsScreenWidth. The radius is chosen so that a card at
		/// ±halfFanAngle lands at x = ±width. `height` is the arc's sagitta, width·tan(half/2), and
		/// shifting the origin down by radius − height/2 centres the arc vertically. Example: with
		/// a 40° fan, half is 20°, radius ≈ 2.92·width and height ≈ 0.18·width.
		/// </summary>
		protected void UpdateCardTransformMatrices(int cards, float time)
		{
			while (_cardTransformMatrices.Count < cards)
			{
				_cardTransformMatrices.Add(new Matrix4x4());
			}
			while (_cardTransformMatrices.Count > cards)
			{
				_cardTransformMatrices.RemoveAt(_cardTransformMatrices.Count - 1);
			}
			
			float fanAngle = Mathf.LerpUnclamped(0f, cardsAngle, time);
			float halfFanAngle = fanAngle * 0.5f;

			float width = Mathf.LerpUnclamped(0f, Mathf.Tan(sequenceCamera.fieldOfView * 0.5f * Mathf.Deg2Rad) * sequenceCamera.aspect * cardsScreenDistance * cardsScreenWidth, time);
			float height = width * Mathf.Tan(halfFanAngle * 0.5f * Mathf.Deg2Rad);
			float radius = width / Mathf.Sin(halfFanAngle * Mathf.Deg2Rad);
			
			Vector3 origin = new Vector3(0f, height * 0.5f - radius, 0f);
			
			// With fewer cards than minCardSpacingSubdivisions, the spacing stays fixed and the
			// cards cluster around the centre. Example: a 40° fan with 3 cards and a minimum of 5
			// gives 10° spacing at −10°, 0° and 10°. With 6 cards the spacing is 8° and the angles
			// run from −20° to 20°.
			float spacing = fanAngle / (Mathf.Max(cards, minCardSpacingSubdivisions) - 1);
			float currentAngle = spacing * (cards - 1) * -0.5f;
			
			for (int i = 0; i < _cardTransformMatrices.Count; ++i)
			{
				// Calculate the card's angle and position around the origin
				float cardAngle = (currentAngle + (i * spacing)) * Mathf.Deg2Rad;
				// Angle 0 points straight up, and negative angles lean left. LookRotation with
				// this up vector tilts each card along its radius, and each later card is pushed
				// cardsDepthSpacing further along z.
				Vector3 cardDirection = new Vector3(Mathf.Sin(cardAngle), Mathf.Cos(cardAngle), 0f);
				Vector3 cardPosition = origin + cardDirection * radius + new Vector3(0f, 0f, i * cardsDepthSpacing);
				
				// Position and orient the card
				_cardTransformMatrices[i] = Matrix4x4.TRS(cardPosition, Quaternion.LookRotation(Vector3.forward, cardDirection), Vector3.one);
			}
		}
		
		/// <summary>
		/// Continue becomes usable only after the fan tween completes.
		/// </summary>
		protected void OnCardsFanned()
		{
			continueButton.enabled = true;
			tapToContinueText.SetActive(true);
		}
		
		/// <summary>
		/// The single end point for both the failure and close paths; the flag is cleared before
		/// onFinishOpenChest fires, so listeners see the reveal as finished.
		/// </summary>
		protected void OnBackgroundHidden()
		{
			chestOpenSequence.gameObject.SetActive(false);
			gameObject.SetActive(false);
			
			openingChest = false;
			
			if (onFinishOpenChest != null)
			{
				onFinishOpenChest();
			}
		}
		
		/// <summary>
		/// Each tank in the pack's tier gets the count that rarityCounts holds for its rarity, and
		/// tanks whose count is zero are skipped. For example, rarityCounts[Rare] = 2 gives every
		/// rare tank in the tier an amount of 2. Coins are zero, so no coin card is made.
		/// </summary>
		protected IEnumerator DelayedShowStarterPack(StoreItemStarterPack starterPack)
		{
			OpenChestResultChestContents contents = new OpenChestResultChestContents();
			contents.tanks = new System.Collections.Generic.List<OpenChestResultTank>();
			contents.coins = 0;
			contents.gems = starterPack.gems;
			TankTierCollection tankTierCollection = Tank.tiers[(int)starterPack.tier];
			for (int i = 0; i < tankTierCollection.tanks; i++)
			{
				int amount = starterPack.rarityCounts[(int)tankTierCollection[i].rarity];
				if (amount > 0)
				{
					contents.tanks.Add(new OpenChestResultTank() { tank = tankTierCollection[i], amount = amount });
				}
			}
			yield return new WaitForSeconds(0.5f);
			OnOpenChest(starterPack.settings.chest, contents);
		}
	}
}

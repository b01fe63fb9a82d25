/*
 * Switches a free-chest button between an available look and an unavailable look, and opens a free
 * chest on click. Every frame, Update checks whether any daily free chest is available and ads
 * allow opening. It restyles the sprite, text and empty-chest images only when that result
 * changes. Awake applies the unavailable look to match _chestAvailable starting false.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UIDesigner;
using Game.Ads;
using Game.TankComponents.Progression;

namespace Game.UI
{
	public class FreeChestBox : MonoBehaviour
	{
		public Image background;
		public Sprite unavaliableSprite;
		public Sprite availableSprite;
		public TextMeshProUGUI text;
		public LocalizedString unavailableText;
		public LocalizedString availableText;
		public Color unavailableTextColor;
		public Color availableTextColor;
		public Image[] emptyChestImages;
		public Color unavailableEmptyChestColor;
		public Color availableEmptyChestColor;

		private bool _chestAvailable;

		protected void Awake()
		{
			background.sprite = unavaliableSprite;
			text.text = unavailableText.text;
			text.color = unavailableTextColor;

			for(var i = 0; i < emptyChestImages.Length; i++)
				emptyChestImages[i].color = unavailableEmptyChestColor;
		}

		protected void Update()
		{
			var available = false;

			for(var i = 0; i < SocialUserTankUpgradeProgressCollection.dailyChests.freeChests.Length; i++)
			{
				if(SocialUserTankUpgradeProgressCollection.dailyChests.freeChests[i].available)
				{
					available = true;
					break;
				}
			}

			// With ads on and no rewarded ad ready, the button counts as unavailable even when a
			// chest is.
			available &= AdManager.adsEnabled == false || AdManager.incentivizedAdAvailable;

			if(available != _chestAvailable)
			{
				_chestAvailable = available;
				background.sprite = _chestAvailable ? availableSprite : unavaliableSprite;
				text.text = _chestAvailable ? availableText.text : unavailableText.text;
				text.color = _chestAvailable ? availableTextColor : unavailableTextColor;

				var emptyChestColor = _chestAvailable ? availableEmptyChestColor : unavailableEmptyChestColor;
				for(var i = 0; i < emptyChestImages.Length; i++)
					emptyChestImages[i].color = emptyChestColor;
			}
		}

		public void OnClick()
		{
			// Clicks while unavailable do nothing; with ads on, the chest opens only if the
			// rewarded ad reports success.
			if(_chestAvailable)
			{
				if(AdManager.adsEnabled)
					AdManager.ShowIncentivizedAd(OnAdShown);
				else
					SocialUserTankUpgradeProgressCollection.OpenFreeChest();
			}
		}
#region Events
		protected void OnAdShown(bool success)
		{
			if(success)
				SocialUserTankUpgradeProgressCollection.OpenFreeChest();
		}
#endregion
	}
}

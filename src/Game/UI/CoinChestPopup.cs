/*
 * Offers the daily coin chest in a tweened popup. CheckShow either shows the popup or, when no
 * coin chest is available, may show an interstitial instead. Yes opens the chest directly, or only
 * after a rewarded ad reports success. No hides the popup and may show an interstitial.
 */
using UnityEngine;
using Game.Ads;
using Game.TankComponents.Progression;

namespace Game.UI
{
	public class CoinChestPopup : MonoBehaviour
	{
		public TweenVisibleBase tweenVisible;

		public void CheckShow()
		{
			// With ads enabled but no rewarded ad ready, nothing appears at all, not even an
			// interstitial.
			if(AdManager.adsEnabled && !AdManager.incentivizedAdAvailable)
				return;

			if(!SocialUserTankUpgradeProgressCollection.dailyChests.coinChestAvailable)
			{
				if(AdManager.adsEnabled && AdManager.interstitialAdAvailable && RemoteSettingsVariables.ShowInterstitialAds)
					AdManager.ShowInterstitialAd();

				return;
			}

			tweenVisible.Show();
		}

		public void OnYesClicked()
		{
			tweenVisible.Hide();

			if(AdManager.adsEnabled && AdManager.incentivizedAdAvailable)
				AdManager.ShowIncentivizedAd(OnAdShown);
			else
				SocialUserTankUpgradeProgressCollection.OpenCoinChest();
		}

		public void OnNoClicked()
		{
			tweenVisible.Hide();

			if(AdManager.adsEnabled && AdManager.interstitialAdAvailable && RemoteSettingsVariables.ShowInterstitialAds)
				AdManager.ShowInterstitialAd();
		}
#region Events
		protected void OnAdShown(bool success)
		{
			if(success)
				SocialUserTankUpgradeProgressCollection.OpenCoinChest();
		}
#endregion
	}
}

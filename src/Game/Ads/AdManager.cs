using System;
using UnityEngine.Advertisements;

namespace Game.Ads
{
	/// <summary>
	/// The game's ads over Unity Ads: a rewarded (incentivized) video and an interstitial one. viewingAd is
	/// true from the start of an ad to its end, with onStartViewingAd and onStopViewingAd raised around it.
	/// </summary>
	public static class AdManager
	{
		public const string incentivizedPlacementId = "rewardedVideo";
		public const string interstitialPlacementId = "video";

		public static Action onStartViewingAd;
		public static Action onStopViewingAd;

		public static bool viewingAd { get; private set; }

		/// <summary>
		/// Ads are on wherever the platform supports them.
		/// </summary>
		public static bool adsEnabled
		{
			get { return Advertisement.isSupported; }
		}

		public static bool incentivizedAdAvailable
		{
			get { return Advertisement.IsReady(incentivizedPlacementId); }
		}

		public static bool interstitialAdAvailable
		{
			get { return Advertisement.IsReady(interstitialPlacementId); }
		}

		/// <summary>
		/// onFinished gets true only when the ad was watched to its end; false when skipped, failed or not
		/// ready.
		/// </summary>
		public static void ShowIncentivizedAd(Action<bool> onFinished)
		{
			Show(incentivizedPlacementId, result =>
			{
				if (onFinished != null)
					onFinished(result == ShowResult.Finished);
			});
		}

		public static void ShowInterstitialAd()
		{
			Show(interstitialPlacementId, null);
		}

		private static void Show(string placementId, Action<ShowResult> callback)
		{
			if (viewingAd || !Advertisement.IsReady(placementId))
			{
				if (callback != null)
					callback(ShowResult.Failed);
				return;
			}

			viewingAd = true;
			if (onStartViewingAd != null)
				onStartViewingAd();

			Advertisement.Show(placementId, new ShowOptions
			{
				resultCallback = result =>
				{
					viewingAd = false;
					if (onStopViewingAd != null)
						onStopViewingAd();
					if (callback != null)
						callback(result);
				}
			});
		}
	}
}

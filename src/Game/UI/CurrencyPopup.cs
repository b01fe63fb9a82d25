/*
 * Shows a "Not Enough" popup whenever SocialUserTankUpgradeProgressCollection raises its static
 * coin or gem purchase-attempt event, with a title that names the currency. Yes sets the shared
 * menu variable selectedTab to 3 and then hides the popup; No only hides it.
 */
using UnityEngine;
using TMPro;
using UIDesigner;
using Game.TankComponents.Progression;

namespace Game.UI
{
	public class CurrencyPopup : MonoBehaviour
	{
		public TweenVisibleBase tweenVisible;
		public TextMeshProUGUI title;
		public TextMeshProUGUI description;

		protected bool _viewingGems;

		protected void Awake()
		{
			// These are static events that outlive this component, so OnDestroy removes the same
			// two handlers.
			SocialUserTankUpgradeProgressCollection.onCoinPurchaseAttempted += OnCoinPurchaseAttempted;
			SocialUserTankUpgradeProgressCollection.onGemPurchaseAttempted += OnGemPurchaseAttempted;
		}

		protected void OnDestroy()
		{
			SocialUserTankUpgradeProgressCollection.onCoinPurchaseAttempted -= OnCoinPurchaseAttempted;
			SocialUserTankUpgradeProgressCollection.onGemPurchaseAttempted -= OnGemPurchaseAttempted;
		}

		public void OnYesClicked()
		{
			UIDesigner.GlobalVariableCollection.variableCollections["MenuVariables"].Set("selectedTab", 3);
			tweenVisible.Hide();
		}

		public void OnNoClicked()
		{
			tweenVisible.Hide();
		}

		private void OnCoinPurchaseAttempted()
		{
			title.text = "Not Enough Coins";
			description.text = "Get More?";
			_viewingGems = false;
			tweenVisible.Show();
		}

		private void OnGemPurchaseAttempted()
		{
			title.text = "Not Enough Gems";
			description.text = "Get More?";
			_viewingGems = true;
			tweenVisible.Show();
		}
	}
}

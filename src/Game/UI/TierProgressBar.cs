/*
 * Shows progress toward the next tier and stays current by listening for player-progress refreshes
 * from Start until OnDestroy. Refresh hides the bar when there is no next tier; otherwise it fills
 * the bar with the progress through the current tier and labels it with the next tier's one-based
 * number.
 */
using UnityEngine;
using TMPro;

namespace Game.UI
{
    public class TierProgressBar : MonoBehaviour, ILocalizedObject
    {
        public global::UI.ProgressBar progressBar;
        public TextMeshProUGUI tierNameText;
        public LocalizedString progressToTierString;

        protected void Start()
        {
            TankComponents.Progression.SocialUserTankUpgradeProgressCollection.playerProgress.onRefreshed += Refresh;
            Refresh();
        }

        protected void OnDestroy()
        {
            TankComponents.Progression.SocialUserTankUpgradeProgressCollection.playerProgress.onRefreshed -= Refresh;
        }

        public void LogTerms(System.Collections.Generic.Dictionary<string, string> terms)
        {
            progressToTierString.LogTerms(terms);
        }

        protected void Refresh()
        {
            int currentXP = TankComponents.Progression.SocialUserTankUpgradeProgressCollection.playerProgress.tierXP;
            TankComponents.Settings.TankTier nextTier;
            // With no next tier for this XP the object hides itself; the subscription still runs,
            // so a later refresh that finds a next tier shows it again.
            if (!TankComponents.Progression.SocialUserTankUpgradeProgressCollection.tierCostCollection.GetNextTier(currentXP, out nextTier))
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);
            progressBar.SetProgress(TankComponents.Progression.SocialUserTankUpgradeProgressCollection.tierCostCollection.GetCurrentTierPercent(currentXP));
            // (int)nextTier is zero-based, so tier value 2 displays as 3.
            tierNameText.text = string.Format(progressToTierString.text, (int)nextTier + 1);
        }
    }
}

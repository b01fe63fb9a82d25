/*
 * Detail popup for one tank, filled from the tank's settings and its upgrade progress. Show stores
 * the tank and its upgrade level at that moment, then Refresh draws everything and plays the show
 * tween. Refresh also runs whenever progression data refreshes, so an upgrade bought while the
 * popup is open redraws it and plays an unlock effect. Hide clears the tank so later refreshes do
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Game.TankComponents;
using Game.TankComponents.Progression;
using Game.TankComponents.Settings;
using System.Collections.Generic;
using Tank = Game.TankComponents.Settings.Tank;
using Stats = Game.TankComponents.Stats;

namespace Game.UI
{
    public class TankListSelectedTankPopup : MonoBehaviour, ILocalizedObject
    {
        public TankList list;
        public TweenVisibleBase tweenVisible;
        public GameObject useButton;

        public Image tankIcon;
        public TextMeshProUGUI tankName;
        public TextMeshProUGUI tankDescription;
        public TextMeshProUGUI abilityName;
        public TextMeshProUGUI abilityDescription;
        public Image abilityImage;
        public TextMeshProUGUI installedUpgrades;
        public TankUpgradeIndicator[] upgradeIndicators;
        public UpgradeTankButton upgradeTankButton;
        public TankStatProgressBar healthStatProgress;
        public TankStatProgressBar speedStatProgress;
        public Image backgroundImage;
        public Sprite[] rarityBackgroundSprites;
        public Image rarityIcon;
        public Sprite[] rarityIconSprites;

        public LocalizedString abilityString;
        public LocalizedString installedUpgradesString;

        protected Tank _tank;
        /// <summary>
        /// One stats object reused as scratch space for the three SetStats calls in Refresh.
        /// </summary>
        protected Stats _stats;
        /// <summary>
        /// Upgrade level last drawn, used to spot a level rise between refreshes.
        /// </summary>
        protected int _upgradeLevel;

        protected void Awake()
        {
            SocialUserTankUpgradeProgressCollection.progressionCollection.onRefreshed += Refresh;
            _stats = new Stats();
        }

        protected void OnDestroy()
        {
            SocialUserTankUpgradeProgressCollection.progressionCollection.onRefreshed -= Refresh;
        }

        public void Show(Tank tank)
        {
            _tank = tank;
            _upgradeLevel = SocialUserTankUpgradeProgressCollection.progressionCollection[_tank].upgradeLevel;
            Refresh();
        }

        public void Hide()
        {
            _tank = null;
            tweenVisible.Hide();
        }

        public void OnUseClicked()
        {
            list.UseTank(_tank);
            // Hidden straight away, since the chosen tank is now the selected one.
            useButton.gameObject.SetActive(false);
        }

        public void LogTerms(Dictionary<string, string> terms)
        {
            abilityString.LogTerms(terms);
            installedUpgradesString.LogTerms(terms);
        }

        protected void Refresh()
        {
            // Null after Hide or before the first Show, so progression refreshes leave a closed
            // popup alone.
            if (_tank == null)
                return;

            TankUpgradeProgress tankProgress = SocialUserTankUpgradeProgressCollection.progressionCollection[_tank];

            useButton.gameObject.SetActive(Tank.selectedSettings != _tank);
            tankIcon.sprite = _tank.tankImage;
            tankName.text = _tank.displayName;
            tankDescription.text = _tank.localizedDescription;
            abilityImage.sprite = _tank.abilityPrefab.icon;
            abilityName.text = string.Format(abilityString.text, _tank.abilityPrefab.displayName);
            abilityDescription.text = _tank.abilityPrefab.localizedDescription;

            tweenVisible.Show();

            // The count is joined first, so level 3 of 5 upgrades gives 3/5, which is then placed
            // into the localized format.
            installedUpgrades.text = string.Format(installedUpgradesString.text, string.Concat(tankProgress.upgradeLevel, "/", _tank.upgradeProgression.upgrades.Length));

            for (int i = 0; i < upgradeIndicators.Length; ++i)
            {
                upgradeIndicators[i].UpdateIndicator(_tank, tankProgress, i);
            }

            if (_upgradeLevel != tankProgress.upgradeLevel)
            {
                // The indicator at the old level is the one just unlocked: going from 2 to 3 plays
                // OnUnlocked on upgradeIndicators[2].
                upgradeIndicators[_upgradeLevel].OnUnlocked();
                _upgradeLevel = tankProgress.upgradeLevel;
            }

            upgradeTankButton.Refresh(tankProgress);

            // Each call overwrites _stats, so health and speed are read before the next call:
            // current level, next level, then the fully upgraded level.
            _tank.SetStats(_stats, 0, tankProgress.upgradeLevel);

            float healthStat1 = _stats.maxHealth;
            float speedStat1 = _stats.maxVelocity;
            _tank.SetStats(_stats, 0, tankProgress.upgradeLevel + 1);
            float healthStat2 = _stats.maxHealth;
            float speedStat2 = _stats.maxVelocity;
            _tank.SetStats(_stats, 0, _tank.upgradeProgression.upgrades.Length);
            float healthStat3 = _stats.maxHealth;
            float speedStat3 = _stats.maxVelocity;

            healthStatProgress.UpdateStat(healthStat1, healthStat2, healthStat3);
            speedStatProgress.UpdateStat(speedStat1, speedStat2, speedStat3);

            // Both sprite arrays are indexed by the rarity enum value and need one entry per
            // rarity, in enum order.
            backgroundImage.sprite = rarityBackgroundSprites[(int)_tank.rarity];
            rarityIcon.sprite = rarityIconSprites[(int)_tank.rarity];
        }
    }
}

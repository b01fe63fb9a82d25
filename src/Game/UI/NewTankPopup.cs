/*
 * Presents newly obtained tanks one at a time in a popup, then reports when none are left. Show
 * stores the caller's list and close callback and pops the last tank, and Refresh fills in that
 * tank's rarity card, texts, ability and stats. Pressing next starts the hide tween, and when it
 * finishes OnHidden either pops the next tank or deactivates the popup and invokes the callback.
 */
using System;
using System.Collections.Generic;
using Game.TankComponents.Settings;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    public class NewTankPopup : MonoBehaviour, ILocalizedObject
    {
        public TweenVisibleBase tweenVisible;
        public ChestOpenTankCard commonCard;
        public ChestOpenTankCard uncommonCard;
        public ChestOpenTankCard rareCard;
        public ChestOpenTankCard vipCard;
        public TextMeshProUGUI tankName;
        public TextMeshProUGUI tankDescription;
        public TextMeshProUGUI abilityName;
        public TextMeshProUGUI abilityDescription;
        public Image abilityImage;
        public TankStatIndicator healthIndicator;
        public TankStatIndicator speedIndicator;

        public LocalizedString abilityString;

        /// <summary>
        /// The caller's list object itself is kept and shrunk from the end as tanks are shown, so
        /// it ends up empty and tanks appear in reverse order.
        /// </summary>
        protected List<Tank> _tanks;
        protected Action _closeCallback;

        protected void Start()
        {
            // The popup stays hidden until Show activates it.
            gameObject.SetActive(false);
        }

        public void Show(List<Tank> tanks, Action onClosed)
        {
            gameObject.SetActive(true);
            _tanks = tanks;
            _closeCallback = onClosed;
            ShowNextTankInList();
        }

        public void OnNextClicked()
        {
            // Advancing waits for the hide tween to finish, and OnHidden then decides whether
            // another tank follows.
            tweenVisible.Hide(OnHidden);
        }

        public void LogTerms(Dictionary<string, string> terms)
        {
            abilityString.LogTerms(terms);
        }

        protected void OnHidden()
        {
            if (_tanks.Count > 0)
            {
                ShowNextTankInList();
                return;
            }

            if (_closeCallback != null)
            {
                gameObject.SetActive(false);

                _closeCallback();
            }
        }

        protected void ShowNextTankInList()
        {
            // Taking the last element lets RemoveAt avoid shifting the rest of the list. The list
            // must hold at least one tank at this point.
            var tank = _tanks[_tanks.Count - 1];
            _tanks.RemoveAt(_tanks.Count - 1);

            Refresh(tank);
            tweenVisible.Show();
        }

        protected void Refresh(Tank tank)
        {
            ChestOpenTankCard openTankCard;

            // Any rarity other than Common, Uncommon or VIP falls through to the rare card.
            switch (tank.rarity)
            {
                case TankRarity.Common:
                    openTankCard = commonCard;
                    break;
                case TankRarity.Uncommon:
                    openTankCard = uncommonCard;
                    break;
                case TankRarity.VIP:
                    openTankCard = vipCard;
                    break;
                default:
                    openTankCard = rareCard;
                    break;
            }

            openTankCard.SetTank(tank, 0, true);

            // Exactly one of the four cards stays active, the one chosen by rarity above.
            commonCard.gameObject.SetActive(openTankCard == commonCard);
            uncommonCard.gameObject.SetActive(openTankCard == uncommonCard);
            rareCard.gameObject.SetActive(openTankCard == rareCard);
            vipCard.gameObject.SetActive(openTankCard == vipCard);

            tankName.text = tank.displayName;
            tankDescription.text = tank.localizedDescription;
            abilityImage.sprite = tank.abilityPrefab.icon;
            // The localized ability string is used as a format pattern, and its {0} placeholder
            // receives the ability's display name.
            abilityName.text = string.Format(abilityString.text, tank.abilityPrefab.displayName);
            abilityDescription.text = tank.abilityPrefab.localizedDescription;

            tweenVisible.Show();

            // The health and speed bars are read from level index 0 of the tank's level
            // progression.
            healthIndicator.UpdateStat(tank.levelProgression.levels[0].stats.healthBars);
            speedIndicator.UpdateStat(tank.levelProgression.levels[0].stats.speedBars);
        }
    }
}

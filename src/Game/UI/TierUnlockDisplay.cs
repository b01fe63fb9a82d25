/*
 * Runs the post-upgrade tier XP sequence through shared variables and events. A positive earned XP
 * opens the XP bar at the tier and fill the player had before the gain. Once the bar is shown, the
 * target fill becomes 1 if the gain crossed into a new tier, or the new fill otherwise. After
 * counting, a crossed tier shows an unlock icon with the tier number and tank count until the
 * unlock-finished event hides it; with no new tier, earned XP is reset to 0 at once, which ends
 * the sequence.
 */
using UnityEngine;
using UIDesigner;
using Game.TankComponents.Settings;
using Game.TankComponents.Progression;

namespace Game.UI
{
    public class TierUnlockDisplay : MonoBehaviour
    {
        [SerializeField]
        private IntVariableReference _earnedXP;
        [SerializeField]
        private BoolVariableReference _xpBarVisible;
        [SerializeField]
        private FloatVariableReference _progress;
        [SerializeField]
        private FloatProviderReference _xpBarProgress;
        [SerializeField]
        private BoolVariableReference _tierUnlockVisible;
        [SerializeField]
        private IntVariableReference _currentTier;
        [SerializeField]
        private IntVariableReference _unlockedTier;
        [SerializeField]
        private IntVariableReference _unlockedTanks;
        [SerializeField]
        private EventReference _xpBarShownEvent;
        [SerializeField]
        private EventReference _xpCountedEvent;
        [SerializeField]
        private EventReference _tierUnlockAnimationFinishedEvent;
        [SerializeField]
        private Transform[] _tierUnlockIcons;
        [SerializeField]
        private Transform _tierUnlockParent;
        [SerializeField]
        private Vector3 _initialTierUnlockRotation;

        /// <summary>
        /// Icon spawned for the current unlock; destroyed when the unlock animation finishes.
        /// </summary>
        private Transform _tierUnlockIcon;

        private void Awake()
        {
            _xpBarShownEvent.AddListener(OnXPBarShown);
            _xpCountedEvent.AddListener(OnXPCounted);
            _tierUnlockAnimationFinishedEvent.AddListener(OnTierUnlockAnimationFinished);
            _earnedXP.AddValueChangeListener(OnEarnedXPChanged, true);
        }

        private void OnDestroy()
        {
            _xpBarShownEvent.RemoveListener(OnXPBarShown);
            _xpCountedEvent.RemoveListener(OnXPCounted);
            _tierUnlockAnimationFinishedEvent.RemoveListener(OnTierUnlockAnimationFinished);
            _earnedXP.RemoveValueChangeListener(OnEarnedXPChanged);
        }

        private void OnEarnedXPChanged()
        {
            // Zero or less is the idle state written at the end of each sequence, so it starts
            // nothing.
            if (_earnedXP.value <= 0)
            {
                return;
            }

            // Subtracting the gain gives the XP from before the upgrade, e.g. 1200 now with 200
            // earned starts the bar from 1000.
            int xp = SocialUserTankUpgradeProgressCollection.playerProgress.tierXP - _earnedXP.value;
            // The +1 offset sets the variable from the tier the player was in before the gain.
            _currentTier.SetValue(((int)SocialUserTankUpgradeProgressCollection.tierCostCollection.GetCurrentTier(xp)) + 1);
            _xpBarProgress.SetValue(SocialUserTankUpgradeProgressCollection.tierCostCollection.GetCurrentTierPercent(xp));
            _xpBarVisible.SetValue(true);
        }

        private void OnXPBarShown()
        {
            int xp = SocialUserTankUpgradeProgressCollection.playerProgress.tierXP;
            TankTier initTier = SocialUserTankUpgradeProgressCollection.tierCostCollection.GetCurrentTier(xp - _earnedXP.value);
            TankTier lastTier = SocialUserTankUpgradeProgressCollection.tierCostCollection.GetCurrentTier(xp);
            float currValue;

            // A gain that crosses a tier boundary only fills the bar to the end; the unlock
            // display covers the new tier.
            if (initTier != lastTier)
            {
                currValue = 1f;
            }
            else
            {
                currValue = SocialUserTankUpgradeProgressCollection.tierCostCollection.GetCurrentTierPercent(xp);
            }
            _progress.SetValue(currValue);
        }

        private void OnXPCounted()
        {
            int xp = SocialUserTankUpgradeProgressCollection.playerProgress.tierXP;
            TankTier initTier = SocialUserTankUpgradeProgressCollection.tierCostCollection.GetCurrentTier(xp - _earnedXP.value);
            TankTier lastTier = SocialUserTankUpgradeProgressCollection.tierCostCollection.GetCurrentTier(xp);

            _xpBarVisible.SetValue(false);
            if (initTier != lastTier)
            {
                // Tier numbers are shown one-based; the tank count comes from the newly reached
                // tier.
                _unlockedTier.SetValue((int)lastTier + 1);
                _unlockedTanks.SetValue(Tank.tiers[(int)lastTier].tanks);

                // Icons are indexed from tier value 1: tier 1 uses icon 0, tier 0 also uses icon
                // 0, and values past the array reuse the last icon.
                _tierUnlockIcon = Instantiate(_tierUnlockIcons[Mathf.Clamp((int)lastTier - 1, 0, _tierUnlockIcons.Length - 1)]);
                _tierUnlockIcon.SetParent(_tierUnlockParent);
                _tierUnlockIcon.localPosition = Vector3.zero;
                _tierUnlockIcon.localRotation = Quaternion.identity;
                _tierUnlockIcon.localScale = Vector3.one;

                // Parent rotation is reset to its start angle, so each unlock animation begins
                // from the same pose.
                _tierUnlockParent.localEulerAngles = _initialTierUnlockRotation;
                _tierUnlockVisible.SetValue(true);
            }
            else
            {
                _earnedXP.SetValue(0);
            }
        }

        private void OnTierUnlockAnimationFinished()
        {
            _tierUnlockVisible.SetValue(false);
            _earnedXP.SetValue(0);
            // Relies on OnXPCounted having created _tierUnlockIcon for this unlock.
            Destroy(_tierUnlockIcon.gameObject);
        }
    }
}

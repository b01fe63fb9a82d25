/*
 * Runs the tank upgrade presentation, driven by a shared tank-index variable, and outlives scene
 * loads until the local social user is reset. An index of zero or more spawns a scaled, silenced
 * preview of that tank and rewinds the intro animation; a negative index destroys the preview.
 * When the upgrade completes, it publishes the upgrade name and coin total, plays the intro and
 * then the loop, and after the intro plus a delay writes the tier XP gained since the preview
 * opened into the earned-XP variable. Earned XP dropping to zero or below sends the
 * tier-update-finished event.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using UIDesigner;
using System;
using Game.TankComponents;
using Game.TankComponents.Settings;
using Game.TankComponents.Progression;
using Social;
using Tank = Game.TankComponents.Settings.Tank;

namespace Game.UI
{
    public class TankUpgradeDisplay : MonoBehaviour
    {
        [SerializeField]
        private Transform _avatarParent;
        /// <summary>
        /// Index into Tank.enabledTanks of the tank being upgraded; a negative value means no
        /// preview is shown.
        /// </summary>
        [SerializeField]
        private IntVariableReference _upgradingTankIndex;
        [SerializeField]
        private IntVariableReference _coins;
        [SerializeField]
        private IntProviderReference _coinsCounter;
        [SerializeField]
        private StringVariableReference _upgradeName;
        [SerializeField]
        private EventReference _tankUpgradedEvent;
        [SerializeField]
        private EventReference _tierUpdateFinished;
        [SerializeField]
        private Transform _upgradeText;
        [SerializeField]
        private Transform _continueButton;
        [SerializeField]
        private IntVariableReference _earnedXP;
        [SerializeField]
        private float _tierUpdateDelay;
        [SerializeField]
        private Animation _introAnimation;
        [SerializeField]
        private GameObject _upgradingIndicator;
        /// <summary>
        /// Largest allowed preview size per axis; the avatar is scaled uniformly to fit inside it.
        /// </summary>
        [SerializeField]
        private Vector3 _maxScale;

        private TankComponents.Avatar.Tank _avatar;
        /// <summary>
        /// Tier XP captured when the preview opened, the baseline for the XP gain reported after
        /// the upgrade.
        /// </summary>
        private int _initialXP;

        protected void Awake()
        {
            TankVariableUpdater.onTankUpgraded += OnTankUpgraded;
            SocialUser.localUser.onReset += OnSocialUserReset;
            _earnedXP.AddValueChangeListener(OnEarnedXPChanged);
            _upgradingTankIndex.AddValueChangeListener(OnUpgradingTankIndexChanged, true);
            // Kept across scene loads; OnSocialUserReset is what destroys it.
            DontDestroyOnLoad(gameObject);
        }

        protected void OnDestroy()
        {
            TankVariableUpdater.onTankUpgraded -= OnTankUpgraded;
            SocialUser.localUser.onReset -= OnSocialUserReset;
            _earnedXP.RemoveValueChangeListener(OnEarnedXPChanged);
            _upgradingTankIndex.RemoveValueChangeListener(OnUpgradingTankIndexChanged);
            // Leaves the shared index at -1 so it no longer points at a tank once this display is
            // gone.
            _upgradingTankIndex.SetValue(-1);
        }

        protected void OnUpgradingTankIndexChanged()
        {
            if (_upgradingTankIndex.value < 0)
            {
                if (_avatar != null)
                {
                    UnityEngine.Object.Destroy(_avatar.gameObject);
                    _avatar = null;
                }
                return;
            }

            _upgradeText.localScale = Vector3.zero;
            _continueButton.localScale = Vector3.zero;
            CreateTank();
            _initialXP = SocialUserTankUpgradeProgressCollection.playerProgress.tierXP;
            _coinsCounter.SetValue(SocialUserTankUpgradeProgressCollection.progressionCollection.coins);
            _upgradingIndicator.SetActive(true);

            // Stop, rewind, play, Sample and stop again poses the model at the first frame of
            // Intro without running it, so it holds that pose until OnTankUpgraded plays the clip.
            _introAnimation.Stop();
            _introAnimation.clip = _introAnimation["Intro"].clip;
            _introAnimation["Intro"].normalizedTime = 0f;
            _introAnimation.Play(PlayMode.StopAll);
            _introAnimation.Sample();
            _introAnimation.Stop();
        }

        protected void OnEarnedXPChanged()
        {
            // Positive values mean XP is still being presented; only zero or below sends the
            // finished event.
            if (_earnedXP.value > 0)
            {
                return;
            }

            _tierUpdateFinished.Send();
        }

        protected void OnTankUpgraded()
        {
            _tankUpgradedEvent.Send();
            Tank tank = Tank.enabledTanks[_upgradingTankIndex.value];
            TankUpgradeProgress progress = SocialUserTankUpgradeProgressCollection.progressionCollection[tank];
            // The name comes from upgrades[upgradeLevel - 1], e.g. at upgrade level 2 it is
            // upgrades[1].
            _upgradeName.SetValue(tank.upgradeProgression.upgrades[progress.upgradeLevel - 1].localizedDescription);
            _coins.SetValue(SocialUserTankUpgradeProgressCollection.progressionCollection.coins);
            _upgradingIndicator.SetActive(false);
            _introAnimation.Play("Intro", PlayMode.StopAll);
            _introAnimation.PlayQueued("Loop");
            // Waits for the whole intro plus _tierUpdateDelay before reporting XP, so the tier
            // display starts after the intro.
            StartCoroutine(DelayedShowTier(_introAnimation.GetClip("Intro").length + _tierUpdateDelay));
        }

        protected void CreateTank()
        {
            Tank tank = Tank.enabledTanks[_upgradingTankIndex.value];
            // The preview uses the avatar prefab of the first collection of the first level,
            // whatever the tank's current level.
            _avatar = Instantiate(tank.levelProgression.levels[0].collections[0].avatarPrefab);
            _avatar.Initialize(tank.tankSkin);

            // Get mesh bounds
            MeshRenderer[] meshRenderers = _avatar.GetComponentsInChildren<MeshRenderer>();
            // Starts as a zero-size box at the parent position, so the box contains that point as
            // well as every mesh.
            Bounds bounds = new Bounds(_avatarParent.position, Vector3.zero);
            for (int i = 0; i < meshRenderers.Length; i++)
            {
                meshRenderers[i].receiveShadows = false;
                meshRenderers[i].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                bounds.Encapsulate(meshRenderers[i].bounds);
            }

            // Scale to fit bounds
            Vector3 relBounds = new Vector3(_maxScale.x / bounds.size.x, _maxScale.y / bounds.size.y, _maxScale.z / bounds.size.z);
            // Smallest per-axis ratio of allowed size to mesh size keeps every axis within
            // _maxScale, e.g. max (2, 2, 2) over bounds (4, 1, 2) gives ratios (0.5, 2, 1) and
            // scale 0.5.
            float minRelBounds = Mathf.Min(relBounds.x, Mathf.Min(relBounds.y, relBounds.z));
            _avatar.transform.parent = _avatarParent;
            _avatar.transform.localPosition = Vector3.zero;
            _avatar.transform.localEulerAngles = new Vector3(90, 0, 0);
            _avatar.transform.localScale = new Vector3(minRelBounds, minRelBounds, minRelBounds);
            _avatar.SetOutlineWidth(0f);

            // Movement particles, trails and drive and idle audio are switched off, so the static
            // preview shows no driving effects.
            foreach (TankMovementParticle particle in _avatar.GetComponentsInChildren<TankMovementParticle>())
            {
                particle.gameObject.SetActive(false);
            }
            foreach (TrailRenderer trailRenderer in _avatar.GetComponentsInChildren<TrailRenderer>())
            {
                trailRenderer.gameObject.SetActive(false);
            }
            TankMovementAudioManager movementAudio = _avatar.GetComponent<TankMovementAudioManager>();
            if (movementAudio != null)
            {
                movementAudio.overallDriveVolume = 0f;
                movementAudio.overallIdleVolume = 0f;
            }
        }

        protected IEnumerator DelayedShowTier(float delay)
        {
            yield return new WaitForSeconds(delay);
            // XP gained since the preview opened, e.g. 1200 now minus 1000 captured gives 200.
            _earnedXP.SetValue(SocialUserTankUpgradeProgressCollection.playerProgress.tierXP - _initialXP);
        }

        protected void OnSocialUserReset()
        {
            // Because of DontDestroyOnLoad, a user reset is what ends this object's life.
            Destroy(gameObject);
        }
    }
}

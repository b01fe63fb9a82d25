/*
 * A slider that sets the static TankUpgradeProgress.overrideUpgradeLevel from its value and shows
 * that level in a label. The value is cast to int, so 2.7 becomes level 2. Play-mode setup is
 * skipped in the editor, where these hooks also run outside play mode.
 */
using Game.TankComponents.Progression;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Game.UI.Test
{
    public class SetTankUpgradeLevelSlider : Slider
    {
        public TextMeshProUGUI upgradeLevel;

        protected override void Awake()
        {
            base.Awake();

            if (!Application.isPlaying) return;

            // Unity carries out Destroy after the current frame's update, so the next line still
            // runs on this object.
            Destroy(gameObject);
            onValueChanged.AddListener(OnValueChanged);
        }

        protected override void Start()
        {
            base.Start();

            if (!Application.isPlaying) return;

            // Feeds the current override back through the handler so the label matches it. The
            // slider's own value is left unchanged.
            OnValueChanged(TankUpgradeProgress.overrideUpgradeLevel);
        }

        protected void OnValueChanged(float value)
        {
            TankUpgradeProgress.overrideUpgradeLevel = (int)value;
            upgradeLevel.text = ((int)value).ToString();
        }
    }
}

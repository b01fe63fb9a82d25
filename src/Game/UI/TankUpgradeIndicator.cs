/*
 * One row of a tank's upgrade list: UpdateIndicator shows the upgrade's description and colors the
 * row by the tank's upgrade level, and OnUnlocked plays a short scale pop.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Game.UI
{
    using Utilities.Singletons;

    public class TankUpgradeIndicator : MonoBehaviour
    {
        public TextMeshProUGUI upgradeDescription;
        public Image background;
        public Color enabledColor;
        public Color disabledColor;

        public void UpdateIndicator(TankComponents.Settings.Tank tank, TankComponents.Progression.TankUpgradeProgress progress, int upgradeIndex)
        {
            upgradeDescription.text = tank.upgradeProgression.upgrades[upgradeIndex].localizedDescription;
            // With upgradeLevel 2, rows 0 and 1 show text in the enabled color, row 2 shows its
            // text in the disabled color, and higher rows hide their text.
            upgradeDescription.gameObject.SetActive(upgradeIndex <= progress.upgradeLevel);
            background.color = upgradeIndex < progress.upgradeLevel ? enabledColor : disabledColor;
        }

        public void OnUnlocked()
        {
            // Jumps to 120% scale, then eases back to normal over 0.4 seconds.
            transform.localScale = new Vector3(1.2f, 1.2f, 1.2f);
            SingletonMonoBehaviour<Tweening>.instance.ScaleTo(transform, 0.4f, Vector3.one, 0f, TweenEasing.Quadratic.EaseIn, false, false);
        }
    }
}

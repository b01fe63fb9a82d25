/*
 * Draws one stat as three overlaid bars for its current, upgraded and fully upgraded values, each
 * mapped into the minValue to maxValue range.
 */
using UnityEngine;
using TMPro;

namespace Game.UI
{
    public class TankStatProgressBar : MonoBehaviour
    {
        public TextMeshProUGUI statText;
        public global::UI.ProgressBar progressBar;
        public global::UI.ProgressBar upgradedProgressBar;
        public global::UI.ProgressBar fullyUpgradedProgressBar;
        public float minValue = 4.2f;
        public float maxValue = 5.6f;

        public void UpdateStat(float stat, float upgradedStat, float fullyUpgradedStat)
        {
            // InverseLerp clamps to 0..1, so with the defaults a value of 4.9 fills half the bar
            // and anything above 5.6 fills it completely.
            progressBar.SetProgress(Mathf.InverseLerp(minValue, maxValue, stat));
            upgradedProgressBar.SetProgress(Mathf.InverseLerp(minValue, maxValue, upgradedStat));
            fullyUpgradedProgressBar.SetProgress(Mathf.InverseLerp(minValue, maxValue, fullyUpgradedStat));
            statText.text = stat.ToString();
        }
    }
}

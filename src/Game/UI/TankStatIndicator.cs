/*
 * Shows a stat as a row of bars: UpdateStat colors the first bars images filled and the rest
 * unfilled, e.g. 3 on five images fills indexes 0 to 2.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    public class TankStatIndicator : MonoBehaviour
    {
        public Image[] barImages;
        public Color filledColor;
        public Color unfilledColor;

        public void UpdateStat(int bars)
        {
            for (int i = 0; i < barImages.Length; i++)
            {
                barImages[i].color = i < bars ? filledColor : unfilledColor;
            }
        }
    }
}

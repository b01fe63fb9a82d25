/*
 * Adds a distance label to the control point arrow, shown to one decimal place and rebuilt only
 * when the rounded value changes.
 */
using System.Text;
using UnityEngine;

namespace Game.UI
{
    /// <summary>
    /// Controller manages a single arrow pointing to a control point, coming from the outside of the screen.
    /// </summary>
    public class ControlPointObjectiveIndicator : ObjectiveIndicator<ControlPointObjectiveIndicator, Game.ControlPointObjectiveIndicator>
    {
        /// <summary>Distance label.</summary>
        public TMPro.TextMeshProUGUI distance;

        /// <summary>
        /// Reused on each change so the label is assembled in the same builder.
        /// </summary>
        private StringBuilder _distanceStringBuilder;
        private int _previousDistance;

        protected override void Awake()
        {
            base.Awake();
            _distanceStringBuilder = new StringBuilder(10);
        }

        public override void UpdateIndicator(Game.ControlPointObjectiveIndicator indicator, Game.TankPlayer player, Vector2 direction)
        {
            base.UpdateIndicator(indicator, player, direction);

            // Distance in tenths: 12.34 becomes 123, and the builder below writes 12, '.', then
            // 123 - 120 = 3, giving "12.3".
            var dist = Mathf.RoundToInt(indicator.GetDistanceToPlayer(player) * 10.0f);
            // Skips string building when the shown tenth is unchanged; the base update above has
            // already run.
            if (dist == _previousDistance)
            {
                return;
            }

            _previousDistance = dist;
            _distanceStringBuilder.Length = 0;
            var significant = dist / 10;
            _distanceStringBuilder.Append(significant);
            _distanceStringBuilder.Append('.');
            _distanceStringBuilder.Append(dist - (significant * 10));

            distance.text = _distanceStringBuilder.ToString();
        }
    }
}

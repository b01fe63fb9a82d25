using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.HUD
{
    public class TankCoordinateText : Text
    {
        public float coordinateScale;

        protected void LateUpdate()
        {
        }

        /// <summary>
        /// Splits a value into whole degrees and minutes, e.g. 12.5 gives 12° 30'.
        /// </summary>
        protected string GetDegreesDecimalMinutes(float value)
        {
            // Get the whole number degrees.
            float degrees = Mathf.Floor(value);

            // Get the minutes (.X deg = XX min)
            float minutes = 60.0f * (value - degrees);

            // Degrees are padded to width 5. Minutes are rounded, so 59.6 prints as 60 and does
            // not carry into the degrees.
            return string.Format("{0,5:##0.}° {1:00.}'", degrees, minutes);
        }
    }
}

using Utilities.Singletons;

namespace Game.UI
{
    /// <summary>Slide a number of transforms to their open positions.</summary>
    public class ChestOpenModelLidSlide : ChestOpenModelLid
    {
        [System.Serializable]
        public class SlideLidSettings
        {
            public UnityEngine.Transform lid;
            public UnityEngine.Vector3 openPosition;

            /// <summary>Animate the lid to its open position.</summary>
            public void Open(float duration)
            {
                // The zero is the tween delay, so every lid starts moving at once and settles with
                // a bounce.
                Tweening.instance.LocalPositionTo(lid, duration, openPosition, 0.0f, TweenEasing.Bounce.EaseOut);
            }
        }

        /// <summary>The various lid transforms to be slid.</summary>
        public SlideLidSettings[] lids;
        /// <summary>
        /// Seconds; every lid in lids uses this same duration.
        /// </summary>
        public float openDuration;

        /// <summary>Slide each lid to its open position.</summary>
        public override void Open()
        {
            // Each entry needs a lid transform, because the tween is started on it with no null
            // check.
            var lidsLength = lids.Length;
            for (int l = 0; l < lidsLength; ++l)
            {
                lids[l].Open(openDuration);
            }
        }
    }
}

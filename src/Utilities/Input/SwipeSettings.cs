using System;

namespace Utilities.Input
{
    /// <summary>
    /// Representation of a swipe configuration. Wraps settings for each direction
    /// </summary>
    [Serializable]
    public class SwipeSettings
    {
        /// <summary>
        /// Whether swipe is allowed at all
        /// </summary>
        public bool allowed;
        /// <summary>
        /// Whether swipe is tested on release instead of when the tolerance is reached
        /// </summary>
        public bool swipeOnRelease;
        /// <summary>
        /// The minimum distance before a swipe is registered. Set to -1 to disable swipe by tolerance
        /// </summary>
        public float swipeTolerance = .1f;
        /// <summary>
        /// Maximum time that the user can swipe before we check the tolerance settings. Set to -1 to ignore
        /// timing on swipe.
        /// </summary>
        public float maxSwipeTime = -1;
    }
}

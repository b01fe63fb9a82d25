using System;

namespace Utilities.Input
{
    /// <summary>
    /// Class representing all the values used to determine if a touch is valid or not
    /// </summary>
	[Serializable]
	public class InputSettings
	{
        /// <summary>
        /// Left swipe settings
        /// </summary>
        public SwipeSettings swipeLeft;
        /// <summary>
        /// Right swipe settings
        /// </summary>
        public SwipeSettings swipeRight;
        /// <summary>
        /// Up swipe settings
        /// </summary>
        public SwipeSettings swipeUp;
        /// <summary>
        /// Down swipe settings
        /// </summary>
        public SwipeSettings swipeDown;
        /// <summary>
        /// Maximum count of objects being tracked at once.
        /// </summary>
        public int allowedInputs;
	}
}

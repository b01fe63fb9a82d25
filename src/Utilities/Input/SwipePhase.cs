namespace Utilities.Input
{
    /// <summary>
    /// Swipe of a touch: one direction when first detected, then SWIPEHELD until the touch ends.
    /// </summary>
    public enum SwipePhase
    {
        NONE,
        SWIPELEFT,
        SWIPERIGHT,
        SWIPEUP,
        SWIPEDOWN,
        SWIPEHELD
    }
}

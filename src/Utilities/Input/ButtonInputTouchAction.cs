namespace Utilities.Input
{
    /// <summary>
    /// Touch gesture that presses a touch button: a touch beginning or a swipe direction.
    /// </summary>
    public enum ButtonInputTouchAction
    {
        PRESS,
        SWIPEDOWN,
        SWIPEUP,
        SWIPELEFT,
        SWIPERIGHT
    }
}

namespace Utilities.Input
{
    /// <summary>
    /// Phase of a touch slot in the current frame.
    /// </summary>
    public enum InputPhase
    {
        NONE,
        BEGAN,
        HELD,
        ENDED
    }
}

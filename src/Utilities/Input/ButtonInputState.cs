namespace Utilities.Input
{
    /// <summary>
    /// Button cycle: NONE, PRESSED for one update, HELD, RELEASED for one update.
    /// </summary>
    public enum ButtonInputState
    {
        NONE,
        PRESSED,
        HELD,
        RELEASED
    }
}

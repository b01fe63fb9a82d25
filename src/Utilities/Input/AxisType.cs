namespace Utilities.Input
{
    /// <summary>
    /// Whether a joystick's axis goes back to zero on release or keeps its last value.
    /// </summary>
    public enum AxisType
    {
        ResetOnRelease,
        KeepOnRelease
    }
}

namespace Utilities.Input
{
    /// <summary>
    /// Whether an axis reads the input's position or its movement since the last frame.
    /// </summary>
    public enum AxisInputType
    {
        POSITION,
        DELTA
    }
}

namespace UI
{
    /// <summary>
    /// Coarsest field UI.DateTime prints; ordered, so each level includes the finer ones.
    /// </summary>
    public enum DateTimePrecision
    {
        Seconds,
        Minutes,
        Hours,
        Days
    }
}

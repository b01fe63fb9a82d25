namespace Game.UI
{
    /// <summary>
    /// Manages indicator arrows in game view for control points.
    /// </summary>
    public class ControlPointObjectiveIndicatorManager : ObjectiveIndicatorManager<Game.ControlPointObjectiveIndicator, ControlPointObjectiveIndicator>
    {
    }
}

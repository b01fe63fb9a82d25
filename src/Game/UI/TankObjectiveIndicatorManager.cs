/*
 * Binds the generic indicator manager to tank indicators and their widgets.
 */
namespace Game.UI
{

	public class TankObjectiveIndicatorManager : ObjectiveIndicatorManager<global::Game.TankObjectiveIndicator, TankObjectiveIndicator>
	{
	}
}

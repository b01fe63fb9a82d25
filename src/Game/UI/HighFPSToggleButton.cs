/*
 * Toggle button whose on-state reads and writes UserSettings.highFPS.
 */
namespace Game.UI
{
	public class HighFPSToggleButton : ToggleButton
	{
		protected override bool _on
		{
			get
			{
				return UserSettings.highFPS;
			}
			set
			{
				UserSettings.highFPS = value;
			}
		}
	}
}

/*
 * Binds the toggle's on state straight to UserSettings.showJoysticks, both reading and writing it.
 */
namespace Game.UI
{
    public class ShowJoysticksToggleButton : ToggleButton
    {
        protected override bool _on
        {
            get { return UserSettings.showJoysticks; }
            set { UserSettings.showJoysticks = value; }
        }
    }
}

/*
 * Binds the toggle's on state straight to UserSettings.sound, both reading and writing it.
 */
namespace Game.UI
{
    public class SoundToggleButton : ToggleButton
    {
        protected override bool _on
        {
            get { return UserSettings.sound; }
            set { UserSettings.sound = value; }
        }
    }
}

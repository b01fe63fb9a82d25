/*
 * Binds the toggle's on state straight to UserSettings.music, both reading and writing it.
 */
namespace Game.UI
{
    public class MusicToggleButton : ToggleButton
    {
        protected override bool _on
        {
            get { return UserSettings.music; }
            set { UserSettings.music = value; }
        }
    }
}

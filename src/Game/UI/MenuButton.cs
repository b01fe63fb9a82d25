namespace Game.UI
{
    /// <summary>
    /// Allows buttons to show and hide a popup menu.
    /// </summary>
    public class MenuButton : UnityEngine.MonoBehaviour
    {
        /// <summary>Menu to show and hide.</summary>
        public PopupMenu menu;

        /// <summary>
        /// Show menu on escape key press.
        /// </summary>
        protected void Update()
        {
            // Escape only opens the menu, while a click toggles it.
            if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape))
            {
                menu.Show();
            }
        }

        /// <summary>
        /// Show and hide menu by directly calling this anywhere
        /// (i.e. from a button's on click event).
        /// </summary>
        public void OnClicked()
        {
            // Calling this toggles the menu on each call, based on its shown flag.
            if (menu.shown)
            {
                menu.Hide();
            }
            else
            {
                menu.Show();
            }
        }
    }
}

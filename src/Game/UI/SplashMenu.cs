/*
 * On the first controller, applies the tank settings chosen before the match
 * (Tank.selectedSettings) to the player. This splash and the loading screen stay up until the
 * player reports that its settings changed. When nothing is selected, or the selection already
 * matches, both are hidden immediately.
 */
using Game.TankComponents.Settings;
using UnityEngine;

namespace Game.UI
{
    public class SplashMenu : MonoBehaviour
    {
        protected TankPlayerController _controller;

        protected void Awake()
        {
            TankPlayerController.onControllerAdded += OnControllerAdded;
        }

        protected void OnDestroy()
        {
            TankPlayerController.onControllerAdded -= OnControllerAdded;
        }

        protected void OnControllerAdded(TankPlayerController controller)
        {
            Tank selectedTank = Tank.selectedSettings;

            if (selectedTank != null && selectedTank != controller.player.tankSettings)
            {
                _controller = controller;
                // Subscribed before the assignment, so a change event raised during the assignment
                // is still caught.
                _controller.player.onTankSettingsChanged += OnSelectedTankSettingsChanged;
                _controller.player.tankSettings = Tank.selectedSettings;
            }
            else
            {
                gameObject.SetActive(false);
                LoadingScreen.Hide();
            }
        }

        protected void OnSelectedTankSettingsChanged()
        {
            // Unsubscribes so this one-shot handler runs only for the first change.
            _controller.player.onTankSettingsChanged -= OnSelectedTankSettingsChanged;
            _controller = null;
            gameObject.SetActive(false);
            LoadingScreen.Hide();
        }
    }
}

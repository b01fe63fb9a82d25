/*
 * Lets the player pick an upgrade level for a tank before spawning. Show loads the level for the
 * player's current settings into the slider. Close applies Tank.selectedSettings and the slider's
 * level to the player, then reopens the spawn menu. Both need a controller to have been added
 * first, because they read the player through _controller.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    public class TankSelectionMenu : MonoBehaviour
    {
        // references
        public SpawnMenu spawnMenu;

        // ui
        public Slider levelSlider;
        public Text levelText;

        // data refs
        protected TankPlayerController _controller;

        protected void Awake()
        {
            TankPlayerController.onControllerAdded += OnControllerAdded;
            TankPlayerController.onControllerRemoved += OnControllerRemoved;
            gameObject.SetActive(false);
        }

        protected void OnDestroy()
        {
            TankPlayerController.onControllerAdded -= OnControllerAdded;
            TankPlayerController.onControllerRemoved -= OnControllerRemoved;
        }

        public void Show()
        {
            // Reads the level for the player's current settings.
            levelSlider.value = _controller.player.GetUpgradeLevelForTankSettings(_controller.player.tankSettings);
            gameObject.SetActive(true);
        }

        public void Close()
        {
            _controller.player.tankSettings = Game.TankComponents.Settings.Tank.selectedSettings;
            // The cast truncates, so a slider value of 2.7 is applied as level 2; the label below
            // uses the same cast to match.
            _controller.player.SetUpgradeLevel((int)levelSlider.value);
            gameObject.SetActive(false);
            spawnMenu.Show();
        }

        public void OnLevelSliderChanged()
        {
            levelText.text = ((int)levelSlider.value).ToString();
        }

        protected void OnControllerAdded(TankPlayerController controller)
        {
            _controller = controller;
        }

        protected void OnControllerRemoved(TankPlayerController controller)
        {
            _controller = null;
        }
    }
}

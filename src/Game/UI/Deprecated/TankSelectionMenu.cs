/*
 * Shows the player's current name and lets the local player pick a tank from a snapping scroll
 * list. The chosen settings are written to the player, and then the spawn menu is shown.
 */
using UnityEngine;
using UnityEngine.UI;

using Game.TankComponents.Settings;

namespace Game.UI.Deprecated {
  public class TankSelectionMenu : MonoBehaviour {
    public SpawnMenu spawnMenu;
    public InputField nameField;
    public ScrollRectSnap tankScrollRect;

    protected TankPlayerController _controller;

    protected void Awake() {
      TankPlayerController.onControllerAdded += OnControllerAdded;
      TankPlayerController.onControllerRemoved += OnControllerRemoved;

      gameObject.SetActive(false);
    }

    protected void OnDestroy() {
      TankPlayerController.onControllerAdded -= OnControllerAdded;
      TankPlayerController.onControllerRemoved -= OnControllerRemoved;
    }

    /// <summary>
    /// OnControllerAdded must have run first, because this reads the stored controller's player.
    /// </summary>
    public void Show() {
      nameField.text = _controller.player.name;
      gameObject.SetActive(true);
    }

    public void OnPlayButtonClicked() {
      // The tank taken is the one whose icon is nearest the scroll view's centre.
      // SelectTankSettings hides this menu before the spawn menu is shown.
      SelectTankSettings(tankScrollRect.GetNearestTransformToCenter().GetComponent<TankSelectionIcon>().settings);
      spawnMenu.Show();
    }

    public void SelectTankSettings(Game.TankComponents.Settings.Tank settings) {
      gameObject.SetActive(false);

      _controller.player.tankSettings = settings;
    }

    protected void OnControllerAdded(TankPlayerController controller) {
      _controller = controller;
    }

    protected void OnControllerRemoved(TankPlayerController controller) {
      _controller = null;
    }
  }
}

/*
 * Keeps a set of weapon HUD widgets over the local controller's tank. Every LateUpdate it follows
 * the tank on screen and updates the widgets. Whenever the tank's level changes, it rebuilds the
 * widgets from each weapon's HUD prefab. It is activated when the controller gains a tank and
 * hidden when the controller loses one.
 */
using UnityEngine;
using UnityEngine.UI;
using Utilities;
using Utilities.Extensions;

namespace Game.UI.HUD.TankComponents {
  [RequireComponent(typeof(RectTransform))]
  public class WeaponCollection : MonoBehaviour {
    public const int maxWeapons = 12;

    public RectTransform weaponArea;

    protected RectTransform _rectTransform;
    protected RectTransform _parent;
    protected TankPlayerController _controller;
    protected FiniteList<Weapon> _weapons;
    protected int _level;

    protected void Awake() {
      TankPlayerController.onControllerAdded += OnPlayerControllerAdded;
      TankPlayerController.onControllerRemoved += OnPlayerControllerRemoved;
      _rectTransform = GetComponent<RectTransform>();
      _parent = _rectTransform.parent as RectTransform;
      _weapons = new FiniteList<Weapon>(maxWeapons);
      gameObject.SetActive(false);
    }

    protected void OnDestroy() {
      TankPlayerController.onControllerAdded -= OnPlayerControllerAdded;
      TankPlayerController.onControllerRemoved -= OnPlayerControllerRemoved;
    }

    /// <summary>
    /// Runs after all Update calls in the frame, so the tank position it reads is this frame's.
    /// </summary>
    protected void LateUpdate() {
      if (_parent == null) { return; }

      if (_controller == null || _controller.tank == null) { return; }

      _rectTransform.localPosition = _parent.WorldToCanvasPosition(_controller.cameraFollowCamera, _controller.tank.transform.position);

      // Widgets are rebuilt only on a level change. Destroy takes effect only at the end of the
      // frame, but the list is cleared at once so the new widgets replace the old entries.
      if (_level != _controller.tank.level) {
        _level = _controller.tank.level;

        // clear weapons

        for (int weaponIndex = 0; weaponIndex < _weapons.Count; weaponIndex++) {
          Destroy(_weapons[weaponIndex].gameObject);
        }
        _weapons.Clear();

        // add weapons

        for (int weaponIndex = 0; weaponIndex < _controller.tank.weaponCollection.weapons; weaponIndex++) {
          var weapon = _controller.tank.weaponCollection[weaponIndex];

          // Weapons whose settings have no HUD prefab get no widget.
          if (weapon.settings.hud == null) { continue; }

          var hud = Instantiate(weapon.settings.hud);

          hud.rectTransform.SetParent(weaponArea);
          // SetParent keeps the world transform by default, so scale and position are reset to
          // place the widget at the area's origin.
          hud.rectTransform.localScale = Vector3.one;
          hud.rectTransform.localPosition = Vector3.zero;

          hud.Initialize(weapon, weaponArea.rect.size);

          _weapons.Add(hud);
        }
      }

      for (int weaponIndex = 0; weaponIndex < _weapons.Count; weaponIndex++) {
        _weapons[weaponIndex].UpdateDisplay();
      }
    }

    protected void OnPlayerControllerAdded(TankPlayerController controller) {
      _controller = controller;
      _controller.onTankAdded += OnControllerTankAdded;
      _controller.onTankRemoved += OnControllerTankRemoved;
    }

    protected void OnPlayerControllerRemoved(TankPlayerController controller) {
      // Unsubscribes from the controller that is currently stored, before that reference is
      // cleared; any other controller argument is ignored.
      if (controller != _controller) { return; }
      _controller.onTankAdded -= OnControllerTankAdded;
      _controller.onTankRemoved -= OnControllerTankRemoved;
      _controller = null;
    }

    protected void OnControllerTankAdded(Game.TankComponents.Tank tank) {
      // For any tank level other than -1, this makes the next LateUpdate rebuild the widgets for
      // this tank.
      _level = -1;
      gameObject.SetActive(true);
    }

    protected void OnControllerTankRemoved(Game.TankComponents.Tank tank) {
      gameObject.SetActive(false);
    }
  }
}

/*
 * Weapon HUD widget for magazine weapons. Initialize resets the cached shot count to -1 and shows
 * an infinity sign when the magazine size is zero or below.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.HUD.TankComponents {
  public class WeaponHoldMagazine : Weapon {
    public ProjectileIconCollection iconCollection;
    public Text shotsRemainingText;
    public Image reloadIndicator;

    protected int _shotsRemaining;

    public override void Initialize(Game.TankComponents.Weapon weapon, Vector2 sizeDelta) {
      base.Initialize(weapon, sizeDelta);
      _shotsRemaining = -1;

      if (weapon.settings.shotsPerMagazine <= 0) {
        shotsRemainingText.text = "∞";
      }
    }
  }
}

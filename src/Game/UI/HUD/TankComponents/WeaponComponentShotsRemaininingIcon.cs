/*
 * Fills an image with the share of the magazine left, and hides it once the weapon is Done.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.HUD.TankComponents {
  public class WeaponComponentShotsRemaininingIcon : WeaponComponent {
    public Image shotsRemainingImage;

    public override void UpdateDisplay() {
      gameObject.SetActive(_weapon.state != Game.TankComponents.WeaponState.Done);

      // The float cast avoids integer division: 3 of 8 gives 0.375, not 0.
      shotsRemainingImage.fillAmount = (float)_weapon.shotsRemaining / _weapon.settings.shotsPerMagazine;
    }
  }
}

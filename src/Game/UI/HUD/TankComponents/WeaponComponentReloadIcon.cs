/*
 * Shows a reload fill bar.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.HUD.TankComponents {
  public class WeaponComponentReloadIcon : WeaponComponent {
    public Image reloadImage;

    public override void UpdateDisplay() {
      // Magazine weapons show the bar once progress rises above 0. Weapons without a magazine show
      // it until progress reaches 1.
      var isReloading = _weapon.settings.shotsPerMagazine > 0
          ? _weapon.normalizedReloadProgress > 0.0f
          : _weapon.normalizedReloadProgress < 1.0f;

      gameObject.SetActive(isReloading);

      reloadImage.fillAmount = _weapon.normalizedReloadProgress;
    }
  }
}

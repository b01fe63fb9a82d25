/*
 * While the weapon is Firing, fills the icon with holdTime divided by the maximum shots charge
 * time, which is read once at Initialize. For example, 0.5 s of a 2 s maximum fills a quarter.
 */
using Game.TankComponents;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.HUD.TankComponents {
  public class WeaponComponentShotsChargeTime : WeaponComponent {
    public Image holdTimeIcon;

    protected float _maximumWeaponShotsChargeTime;

    public override void Initialize(Game.TankComponents.Weapon weapon) {
      base.Initialize(weapon);

      _maximumWeaponShotsChargeTime = weapon.GetMaximumShotsChargeTime();
    }

    public override void UpdateDisplay() {
      gameObject.SetActive(_weapon.state == Game.TankComponents.WeaponState.Firing);

      holdTimeIcon.fillAmount = _weapon.holdTime / _maximumWeaponShotsChargeTime;
    }
  }
}

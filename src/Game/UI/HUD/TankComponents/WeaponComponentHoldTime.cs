/*
 * Shows hold progress while the weapon is Firing. The maximum hold time is read once at
 * Initialize, and each update fills the icon with holdTime divided by that maximum, which Image
 * clamps to 0..1.
 */
using Game.TankComponents;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.HUD.TankComponents {
  public class WeaponComponentHoldTime : WeaponComponent {
    public Image holdTimeIcon;

    protected float _maximumWeaponHoldTime;

    public override void Initialize(Game.TankComponents.Weapon weapon) {
      base.Initialize(weapon);

      _maximumWeaponHoldTime = weapon.GetMaximumHoldTime();
    }

    public override void UpdateDisplay() {
      gameObject.SetActive(_weapon.state == Game.TankComponents.WeaponState.Firing);

      holdTimeIcon.fillAmount = _weapon.holdTime / _maximumWeaponHoldTime;
    }
  }
}

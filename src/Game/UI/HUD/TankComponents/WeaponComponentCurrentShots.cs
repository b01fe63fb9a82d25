/*
 * Shows a projectile-icon count until the weapon is Done. Simultaneous fire types show the
 * remaining shots, and other types show the current shot number; an unchanged count skips the
 * relayout.
 */
using UnityEngine;

namespace Game.UI.HUD.TankComponents {
  public class WeaponComponentCurrentShots : WeaponComponent {
    public ProjectileIconCollection iconCollection;

    public override void UpdateDisplay() {
      gameObject.SetActive(_weapon.state != Game.TankComponents.WeaponState.Done);
      var firingType = _weapon.settings.fireType;
      
      if (firingType == Game.TankComponents.WeaponFireType.Simultaneous) {
        iconCollection.SetProjectileCount(_weapon.shotsRemaining);
      } else {
        iconCollection.SetProjectileCount(_weapon.shotNumber);
      }
    }
  }
}

/*
 * Weapon HUD widget holding icon and ammo-image references, with no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.HUD.TankComponents {
  public class WeaponHoldPartialReload : Weapon {
    public ProjectileIconCollection iconCollection;
    public Image remainingAmmoIndicator;

    protected int _shotsRemaining;
  }
}

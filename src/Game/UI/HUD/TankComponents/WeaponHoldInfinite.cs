/*
 * Weapon HUD widget that uses the base behaviour unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.HUD.TankComponents {
  public class WeaponHoldInfinite : Weapon {
  }
}

/*
 * Base for one weapon HUD element. Initialize stores the weapon, so subclasses that override it
 * must call the base method to keep it.
 */
using Game.TankComponents;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.HUD.TankComponents {
  public abstract class WeaponComponent : MonoBehaviour {
    protected Game.TankComponents.Weapon _weapon;

    public abstract void UpdateDisplay();

    public virtual void Initialize(Game.TankComponents.Weapon weapon) {
      _weapon = weapon;
    }
  }
}

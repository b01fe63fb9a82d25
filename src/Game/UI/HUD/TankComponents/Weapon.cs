/*
 * Base HUD widget for one weapon. Awake caches its child WeaponComponents, Initialize passes the
 * weapon to each of them, and UpdateDisplay fans out to them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI.HUD.TankComponents {
  public class Weapon : MonoBehaviour {
    public RectTransform rectTransform { get; protected set; }
    
    protected WeaponComponent[] _components;
    protected Vector2 _defaultSizeDelta;
    protected Game.TankComponents.Weapon _weapon;
    
    protected void Awake() {
      rectTransform = GetComponent<RectTransform>();
      // Without the includeInactive argument, only active child components are collected.
      _components = GetComponentsInChildren<WeaponComponent>();
      _defaultSizeDelta = rectTransform.sizeDelta;
    }

    public virtual void Initialize(Game.TankComponents.Weapon weapon, Vector2 sizeDelta) {
      _weapon = weapon;

      // Takes the minimum on each axis, so the widget can only shrink: a default of (200, 80) with
      // (150, 100) gives (150, 80).
      rectTransform.sizeDelta = Vector2.Min(sizeDelta, _defaultSizeDelta);

      for (int componentIndex = 0; componentIndex < _components.Length; componentIndex++) {
        _components[componentIndex].Initialize(weapon);
      }
    }

    public virtual void UpdateDisplay() {
      for (int componentIndex = 0; componentIndex < _components.Length; componentIndex++) {
        _components[componentIndex].UpdateDisplay();
      }
    }
  }
}

/*
 * HUD widget for one tank objective indicator. It picks a status icon and tint in priority order:
 * recent damage, recent heal, spotted enemy, then recent resource collection. When none applies,
 * it uses the indicator's displayColor with no icon. Tints, icon visibility, sprite and health bar
 * are written only when their values change.
 */
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
	public class TankObjectiveIndicator : ObjectiveIndicator<TankObjectiveIndicator, global::Game.TankObjectiveIndicator>
	{
		public ProgressBar healthProgressBar;
		public Image iconImage;
		public Color damageColor;
		public Color healColor;
		public Color spotColor;
		public Color collectResourcesColor;
		public Sprite damageSprite;
		public Sprite healSprite;
		public Sprite spotSprite;
		public Sprite collectResourcesSprite;
		public float damageShowTime;
		public float healShowTime;
		public float resourceCollectionShowTime;
		public Graphic[] coloredGraphics;
		protected Color _currentColor;
		protected float _normalizedTankHealth;

		public override void UpdateIndicator(global::Game.TankObjectiveIndicator indicator, Game.TankPlayer player, Vector2 direction) {
			base.UpdateIndicator(indicator, player, direction);

			if (this._indicator != indicator) {
				this._indicator = indicator;
			}
			Color c = this._indicator.displayColor;
			Sprite icon = null;
			// Each timed case applies while the time since its event is under its show time.
			float now = Time.time;
			float damagedDiff = now - this._indicator.lastTankDamagedTime;
			float healedDiff = now - this._indicator.lastTankHealedTime;
			float collectedResourcesDiff = now - this._indicator.lastTankCollectedResourcesTime;
			// Damage outranks everything, so a tank damaged 0.5 s ago with damageShowTime 1 shows
			// the damage icon even if it was also just healed.
			if (damagedDiff < this.damageShowTime) {
				icon = this.damageSprite;
				c = this.damageColor;
			} else if (healedDiff < this.healShowTime) {
				icon = this.healSprite;
				c = this.healColor;
			} else if (this._indicator.spottedEnemy) {
				icon = this.spotSprite;
				c = this.spotColor;
			} else if (collectedResourcesDiff < this.resourceCollectionShowTime) {
				icon = this.collectResourcesSprite;
				c = this.collectResourcesColor;
			}

			// The color is cached so all coloredGraphics are repainted only when the chosen color
			// changes.
			if (c != this._currentColor) {
				this._currentColor = c;
				for (int i = 0; i < this.coloredGraphics.Length; i++) {
					this.coloredGraphics[i].color = this._currentColor;
				}
			}
			bool showing = icon != null;
			if (showing != this.iconImage.gameObject.activeSelf) {
				this.iconImage.gameObject.SetActive(showing);
			}
			if (showing && (icon != this.iconImage.sprite)) {
				this.iconImage.sprite = icon;
			}
			// Health is cached so SetProgress runs only when the value changes.
			if (this._normalizedTankHealth != this._indicator.normalizedTankHealth) {
				this._normalizedTankHealth = this._indicator.normalizedTankHealth;
				this.healthProgressBar.SetProgress(this._normalizedTankHealth);
			}
		}
	}

}

/*
 * Pooled icon for one active buff. The sprite is swapped only when it changes. Timed buffs show a
 * radial fill that drains over the buff's duration, and buffs with zero duration hide the fill.
 */
using Game.TankComponents;
using UnityEngine;
using UnityEngine.UI;
using Utilities.Recycling;

namespace Game.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class TankInfoBuffIcon : RecycleableMonoBehaviour<TankInfoBuffIcon>
	{
		public RectTransform rectTransform { get; protected set; }
		public Image buffIcon;
		public Image progressIcon;

		protected void Awake() {
			this.rectTransform = GetComponent<RectTransform>();
		}

		public void UpdateDisplay(TankBuffManager.ActiveTankBuff buff) {
			if (this.buffIcon.sprite != buff.buff.icon) {
				this.buffIcon.sprite = buff.buff.icon;
			}
			bool showing = buff.buff.duration > 0f;
			if (showing != this.progressIcon.gameObject.activeSelf) {
				this.progressIcon.gameObject.SetActive(showing);
			}
			if (showing) {
				// For example, with a duration of 10 added 4 s ago, the fill is 0.6; Image clamps
				// fillAmount to the range 0 to 1.
				this.progressIcon.fillAmount = 1f - ((Time.time - buff.addTime) / buff.buff.duration);
			}
		}
	}

}

/*
 * A menu tab button that stores its selected state as non-interactability. The selected tab's
 * button is disabled and scaled by selectedScale, and the others go back to the size recorded in
 * Awake. Tab selection and snap notifications both set this flag, resize the button and pass the
 * notification on to the button's own tab.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Game.UI
{
	public class MenuTabButton : Button
	{
		// Fields
		public MenuTab tab;
		public RectTransform icon;
		public Vector2 selectedScale;
		protected MenuTabs _tabs;
		protected RectTransform _transform;
		protected Vector2 _defaultSizeDelta;
		protected Vector2 _defaultIconSizeDelta;
		
		// Properties
		public bool selected => !this.interactable;

		// Methods
		protected override void Awake() {
			base.Awake();

			// Outside play mode nothing is cached. RefreshSize reads these cached sizes, so it
			// only gives correct sizes after this Awake has run in play mode.
			if (!Application.isPlaying) return;

			this._transform = this.GetComponent<RectTransform>();
			this._defaultSizeDelta = this._transform.sizeDelta;

			if (this.icon != null) {
				this._defaultIconSizeDelta = this.icon.sizeDelta;
			}
		}

		public void Initialize(MenuTabs tabs) {
			this._tabs = tabs;
		}

		public override void OnPointerClick(PointerEventData eventData) {
			base.OnPointerClick(eventData);
		}

		public virtual void OnTabSelected(MenuTab selectedTab) {
			this.interactable = this.tab != selectedTab;
			this.RefreshSize();
			this.tab.OnTabSelected(selectedTab);
		}

		public void OnTabSnapped(MenuTab snappedTab) {
			if (this.tab == snappedTab) {
				this.interactable = false;
			} else {
				this.interactable = true;
			}
			this.RefreshSize();
			this.tab.OnTabSnapped(snappedTab);
		}

		protected void RefreshSize() {
			if (this.interactable) {
				this._transform.sizeDelta = this._defaultSizeDelta;
				if (this.icon != null) {
					this.icon.sizeDelta = this._defaultIconSizeDelta;
				}
			}
			else {
				this._transform.sizeDelta = new Vector2(this._defaultSizeDelta.x * this.selectedScale.x, this._defaultSizeDelta.y * this.selectedScale.y);
				if (this.icon != null) {
					this.icon.sizeDelta = new Vector2(this._defaultIconSizeDelta.x * this.selectedScale.y, this._defaultIconSizeDelta.y * this.selectedScale.y);
				}
			}
		}
	}
}

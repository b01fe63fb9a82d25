/*
 * Row of pooled buff icons for one tank. UpdateBuffs grows or shrinks the pool to tank.activeBuffs
 * and lays the row out again only when the count changed. It then gives buff i to the i-th active
 * icon in pool order. LayoutBuffIcons centers the row horizontally, iconSpacing apart.
 */
using Game.TankComponents;
using UnityEngine;
using Utilities.Recycling;

namespace Game.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class TankInfoBuffs : MonoBehaviour
	{
		public TankInfoBuffIcon buffIconPrefab;
		public float iconSpacing;
		protected RectTransform _rectTransform;
		protected MonoBehaviourRecycler<TankInfoBuffIcon> _buffIconRecycler;

		protected void Awake() {
			this._rectTransform = GetComponent<RectTransform>();
			this._buffIconRecycler = new MonoBehaviourRecycler<TankInfoBuffIcon>(this.buffIconPrefab);
		}

		public void UpdateBuffs(Tank tank) {
			if (this._buffIconRecycler.activeObjects < tank.activeBuffs) {
				while(this._buffIconRecycler.activeObjects < tank.activeBuffs) {
					TankInfoBuffIcon icon = this._buffIconRecycler.ActivateObject();
					icon.rectTransform.SetParent(this._rectTransform);
					icon.rectTransform.localScale = Vector3.one;
				}
				this.LayoutBuffIcons();
			}
			if (this._buffIconRecycler.activeObjects > tank.activeBuffs) {
				while(this._buffIconRecycler.activeObjects > tank.activeBuffs) {
					// Icons are detached from this row before going back to the pool.
					this._buffIconRecycler.lastActiveObject.rectTransform.SetParent(null);
					this._buffIconRecycler.DeactivateObject(this._buffIconRecycler.lastActiveObject);
				}
				this.LayoutBuffIcons();
			}
			int buffIndex = 0;
			var node = this._buffIconRecycler.firstActiveNode;
			while (node != null) {
				// Buff index follows pool order, so the i-th active icon always shows buff i.
				node.Value.UpdateDisplay(tank.GetActiveBuff(buffIndex));
				node = node.Next;
				++buffIndex;
			}
		}

		protected void LayoutBuffIcons() {
			// Centers the row: 3 icons with spacing 20 give minX -20 and positions -20, 0 and 20;
			// a single icon sits at 0.
			float minX = (this._buffIconRecycler.activeObjects - 1) * -0.5f * this.iconSpacing;
			int index = 0;
			var node = this._buffIconRecycler.firstActiveNode;
			while (node != null) {
				node.Value.rectTransform.localPosition = new Vector3(minX + (index * this.iconSpacing), 0, 0);
				node = node.Next;
				++index;
			}
		}
	}

}

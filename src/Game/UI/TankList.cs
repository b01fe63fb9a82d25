/*
 * Lists tank tiers in a recycled scroll list, one entry per tier from Tank.tiers, and hands out
 * pooled tank cells to those entries through GetTankListTank. The list redraws when progression
 * data refreshes, when test or override upgrade settings change, or when the selected tank
 * changes. Clicking a tank opens the detail popup, whose use action comes back through UseTank to
 * set the selected tank.
 */
using System.Collections.Generic;
using UnityEngine;
using Game.TankComponents.Progression;
using Game.TankComponents.Settings;
using UI;
using Utilities.Recycling;

namespace Game.UI
{
    public class TankList : ScrollList<TankTierCollection>
    {
        public TankListTank tankPrefab;
        public TankListSelectedTankPopup popup;
        public int rows;

        public RectTransform canvasTransform { get; protected set; }

        protected MonoBehaviourRecycler<TankListTank> _tankListTankRecycler;

        protected override void Awake()
        {
            // Needs a Canvas among the parents; without one, GetComponentInParent returns null and
            // the next line throws.
            Canvas canvas = GetComponentInParent<Canvas>();
            canvasTransform = canvas.GetComponent<RectTransform>();

            _items = new List<TankTierCollection>(Tank.tiers.Length);

            for (int i = 0; i < Tank.tiers.Length; ++i)
            {
                _items.Add(Tank.tiers[i]);
            }

            _tankListTankRecycler = new MonoBehaviourRecycler<TankListTank>(tankPrefab);

            SocialUserTankUpgradeProgressCollection.progressionCollection.onRefreshed += Refresh;
            TankUpgradeProgress.onTestModeChanged += Refresh;
            TankUpgradeProgress.onOverrideUpgradeLevelChanged += Refresh;
            Tank.onSelectedTankChanged += OnSelectedTankChanged;

            base.Awake();
        }

        protected void Start()
        {
            UpdateElementPositions();
        }

        protected void OnDestroy()
        {
            SocialUserTankUpgradeProgressCollection.progressionCollection.onRefreshed -= Refresh;
            TankUpgradeProgress.onTestModeChanged -= Refresh;
            TankUpgradeProgress.onOverrideUpgradeLevelChanged -= Refresh;
            Tank.onSelectedTankChanged -= OnSelectedTankChanged;
        }

        public override void Refresh()
        {
            base.Refresh();

            // Move each active list element to the front of the sibling order.
            LinkedListNode<ScrollListElement<TankTierCollection>> node = _listElementRecycler.firstActiveNode;

            while (node != null)
            {
                // Moving each node to index 0 in turn reverses the order: nodes A, B, C end up as
                // C, B, A.
                node.Value.transform.SetSiblingIndex(0);
                node = node.Next;
            }
        }

        /// <summary>
        /// Takes a cell from the pool and points it back at this list before returning it.
        /// </summary>
        public TankListTank GetTankListTank()
        {
            TankListTank tankListTank = _tankListTankRecycler.ActivateObject();
            tankListTank.Initialize(this);

            return tankListTank;
        }

        public void OnTankClicked(Tank tank)
        {
            popup.Show(tank);
        }

        public void UseTank(Tank tank)
        {
            Tank.selectedSettings = tank;
            // Redraws so the new selection is reflected in the cells.
            Refresh();
        }

        protected void OnSelectedTankChanged(Tank tank)
        {
            Refresh();
        }
    }
}

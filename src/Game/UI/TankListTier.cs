/*
 * Lays out one tier of the tank list as a centred grid of pooled tank cells, then tints and fades
 * it by tier progress. Initialize caches the parent list and creates the cell list. Refresh
 * rebuilds the grid through RefreshCollection only when the bound tier collection has changed,
 * then recolors the tier and refreshes each cell. ClearTanks hands every cell back to its recycler
 * and forgets the bound collection, so it runs on deactivation and before each rebuild.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Game.UI
{
    public class TankListTier : global::UI.ScrollListElement<TankComponents.Settings.TankTierCollection>, ILocalizedObject
    {
        /// <summary>
        /// Added on both sides of the tier width, so the element is columns times cell width plus
        /// twice this value.
        /// </summary>
        public int horizontalPadding;
        public TextMeshProUGUI tierName;
        /// <summary>
        /// Format string for the tier title; it receives _index + 1, the one-based tier number, as
        /// its first argument.
        /// </summary>
        public LocalizedString tierPrefix;
        public CanvasGroup fadeGroup;
        public Graphic[] colorizedGraphics;
        public Color lockedColor;
        public Color unlockedColor;

        protected TankList _tankList;
        protected System.Collections.Generic.List<TankListTank> _tanks;
        /// <summary>
        /// Tier collection the cells were last built for; ClearTanks sets it to null, which forces
        /// the next Refresh to rebuild.
        /// </summary>
        protected TankComponents.Settings.TankTierCollection _collection;

        public float iPhoneXScale = 0.85f;

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            ClearTanks();
        }

        public override void Initialize(global::UI.ScrollList<TankComponents.Settings.TankTierCollection> parent)
        {
            base.Initialize(parent);
            _tankList = (object)_list as TankList;
            _tanks = new System.Collections.Generic.List<TankListTank>();
        }

        public override void Refresh(int listIndex)
        {
            base.Refresh(listIndex);
            // Reference comparison: the grid is rebuilt only when the scroll list binds a
            // different collection, so refreshing the same tier keeps its cells.
            if ((object)_collection != (object)item)
            {
                RefreshCollection();
            }

            // Becomes true when at least one tank in the tier has progress marked as owned; such a
            // tier stays fully opaque even while locked.
            bool hasUnowned = false;
            for (int i = 0; i < _collection.tanks; i++)
            {
                TankComponents.Progression.TankUpgradeProgress progress = TankComponents.Progression.SocialUserTankUpgradeProgressCollection.progressionCollection[_collection[i]];
                if (progress != null && progress.owned)
                {
                    hasUnowned = true;
                }
            }
            int xp = TankComponents.Progression.SocialUserTankUpgradeProgressCollection.playerProgress.tierXP;
            TankComponents.Settings.TankTier nextTier;
            bool unlocked;
            // When GetNextTier reports no next tier, every tier counts as unlocked; otherwise only
            // indexes below the next tier are, e.g. next tier 2 unlocks indexes 0 and 1.
            if (!TankComponents.Progression.SocialUserTankUpgradeProgressCollection.tierCostCollection.GetNextTier(xp, out nextTier))
            {
                unlocked = true;
            }
            else
            {
                unlocked = _index < (int)nextTier;
            }

            Color col = unlocked ? unlockedColor : lockedColor;
            for (int i = 0; i < colorizedGraphics.Length; i++)
            {
                colorizedGraphics[i].color = col;
            }

            // A locked tier with no owned tank is dimmed to a quarter opacity.
            if (unlocked || hasUnowned)
            {
                fadeGroup.alpha = 1f;
            }
            else
            {
                fadeGroup.alpha = 0.25f;
            }

            TankComponents.Settings.TankTierCollection tierCollection = item;
            // Cell i shows tank i of the collection, matching the column-major order used when the
            // cells were laid out.
            for (int i = 0; i < _tanks.Count; i++)
            {
                _tanks[i].Refresh(tierCollection[i]);
            }
        }

        public void LogTerms(System.Collections.Generic.Dictionary<string, string> terms)
        {
            tierPrefix.LogTerms(terms);
        }

        protected void RefreshCollection()
        {
            ClearTanks();
            _collection = item;
            int rows = _tankList.rows;
            // Ceiling division, e.g. 7 tanks in 3 rows gives (7 - 1) / 3 + 1 = 3 columns.
            int columns = (_collection.tanks - 1) / rows + 1;
            Rect rect = _tankList.tankPrefab.GetComponent<RectTransform>().rect;
            transform.sizeDelta = new Vector2(rect.width * columns + horizontalPadding * 2, rect.height * rows);
            // Centre of the top-left cell relative to the element centre, so the grid is centred;
            // 3 columns and 2 rows of 100 by 50 cells give (-100, 25).
            Vector2 offset = new Vector2(-(columns - 1) * rect.width * 0.5f, (rows - 1) * rect.height * 0.5f);
            tierName.text = string.Format(tierPrefix.text, _index + 1);
            for (int i = 0; i < _collection.tanks; i++)
            {
                TankListTank tank = _tankList.GetTankListTank();
                Transform t = tank.transform;
                // Cells fill column by column: with 3 rows, tank 4 lands in column 1, row 1.
                int c = i / rows;
                int r = i - c * rows;
                t.SetParent(transform, true);
                t.localPosition = new Vector3(offset.x + rect.width * c, offset.y - rect.height * r);
                t.localScale = Vector3.one;
                // Each new cell goes to sibling index 1, right after the first child, which pushes
                // earlier cells further down the order.
                t.SetSiblingIndex(1);
                _tanks.Add(tank);
            }
        }

        protected void ClearTanks()
        {
            if (_tanks.Count > 0)
            {
                for (int i = 0; i < _tanks.Count; i++)
                {
                    // Detached before being handed back to the recycler, so the pooled cell no
                    // longer moves with this element.
                    _tanks[i].transform.parent = null;
                    _tanks[i].recycler.DeactivateObject(_tanks[i]);
                }
                _tanks.Clear();
            }
            _collection = null;
        }
    }
}

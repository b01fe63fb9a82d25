/*
 * Shows ammo icons for the local player's tank, one column per weapon and one icon per magazine
 * shot. Controller events bring in the tank and show the display. LateUpdate rebuilds the icons
 * from a recycler whenever the tank's level changes, then refreshes every active icon each frame.
 * Losing the tank returns every icon and hides the display.
 */
using System.Collections.Generic;
using Game.TankComponents;
using UnityEngine;
using UnityEngine.EventSystems;
using Utilities.Recycling;

namespace Game.UI.HUD
{
    [RequireComponent(typeof(RectTransform))]
    public class TankAmmoDisplay : UIBehaviour
    {
        public TankAmmoIcon iconPrefab;

        protected Game.TankComponents.PlayerTank _tank;
        protected MonoBehaviourRecycler<TankAmmoIcon> _ammoIconRecycler;
        protected Vector2 _defaultIconSizeDelta;
        /// <summary>
        /// The tank level the icons were last built for; LateUpdate rebuilds when it differs from
        /// the tank's level.
        /// </summary>
        protected int _level;

        public RectTransform rectTransform { get; protected set; }

        protected override void Awake()
        {
            base.Awake();

            if (!Application.isPlaying)
            {
                return;
            }

            this.rectTransform = GetComponent<RectTransform>();
            _ammoIconRecycler = new MonoBehaviourRecycler<TankAmmoIcon>(iconPrefab);
            // The prefab's own size is the aspect ratio that every icon is scaled from in
            // CreateShotsForWeapon.
            _defaultIconSizeDelta = iconPrefab.GetComponent<RectTransform>().sizeDelta;

            TankPlayerController.onControllerAdded += OnControllerAdded;
            TankPlayerController.onControllerRemoved += OnControllerRemoved;

            // Hidden until a tank arrives; the controller events subscribed above still reach it
            // while inactive.
            gameObject.SetActive(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (!Application.isPlaying)
            {
                return;
            }

            TankPlayerController.onControllerAdded -= OnControllerAdded;
            TankPlayerController.onControllerRemoved -= OnControllerRemoved;
        }

        protected void LateUpdate()
        {
            if (_tank == null)
            {
                return;
            }

            // A level change rebuilds every icon, presumably because the weapon set or magazine
            // sizes may differ.
            if (_level != _tank.level)
            {
                _level = _tank.level;
                UpdateWeapons();
            }

            // Only icons handed out by the recycler are visited, which is the set the last rebuild
            // created.
            LinkedListNode<TankAmmoIcon> ammoIconNode = _ammoIconRecycler.firstActiveNode;

            while (ammoIconNode != null)
            {
                ammoIconNode.Value.UpdateDisplay();
                ammoIconNode = ammoIconNode.Next;
            }
        }

        protected void OnControllerAdded(TankPlayerController controller)
        {
            controller.onTankAdded += OnControllerAddTank;
            controller.onTankRemoved += OnControllerRemoveTank;
        }

        protected void OnControllerRemoved(TankPlayerController controller)
        {
            controller.onTankAdded -= OnControllerAddTank;
            controller.onTankRemoved -= OnControllerRemoveTank;
        }

        protected void OnControllerAddTank(Game.TankComponents.PlayerTank tank)
        {
            _tank = tank;

            gameObject.SetActive(true);
            // No real level equals -1, so the next LateUpdate always builds icons for the new
            // tank.
            _level = -1;
        }

        protected void OnControllerRemoveTank(Game.TankComponents.PlayerTank tank)
        {
            // Icons go back to the recycler before the tank is dropped, so no icon keeps updating
            // against a removed weapon.
            _ammoIconRecycler.DeactivateAll();
            _tank = null;

            gameObject.SetActive(false);
        }

        protected void UpdateWeapons()
        {
            // Deactivate all of the old icons.
            _ammoIconRecycler.DeactivateAll();

            // Get the bounding area.
            Rect bounds = rectTransform.rect;
            // The width is split evenly between weapons: 300 units and 3 weapons give columns 100
            // wide, starting at bounds.x + 0, + 100 and + 200.
            float columnWidth = bounds.width / _tank.weaponCollection.weapons;

            for (int i = 0; i < _tank.weaponCollection.weapons; ++i)
            {
                float x = bounds.x + columnWidth * i;
                Rect weaponBounds = new Rect(x, bounds.y, columnWidth, bounds.height);
                CreateShotsForWeapon(_tank.weaponCollection[i], weaponBounds);
            }
        }

        protected void CreateShotsForWeapon(Weapon weapon, Rect bounds)
        {
            // Get the amount of shots.
            int shots;

            // A weapon without a magazine still gets one icon, which shows its shot progress.
            if (weapon.settings.shotsPerMagazine <= 0)
            {
                shots = 1;
            }
            else
            {
                shots = weapon.settings.shotsPerMagazine;
            }

            float maxIconWidthPerShot = bounds.width / shots / _defaultIconSizeDelta.x;
            float maxIconHeight = bounds.height / _defaultIconSizeDelta.y;
            // One factor scales both axes, so icons keep the prefab's aspect ratio. A 100 by 40
            // column with 4 shots and a 20 by 20 icon gives min(1.25, 2) = 1.25, so each icon is
            // 25 by 25 and the row is 100 by 25, centred in the column.
            Vector2 iconSizeDelta = _defaultIconSizeDelta * Mathf.Min(maxIconWidthPerShot, maxIconHeight);
            float totalWidth = iconSizeDelta.x * shots;
            float totalHeight = iconSizeDelta.y;
            Rect totalIconBounds = new Rect(bounds.center.x - totalWidth * 0.5f, bounds.center.y - totalHeight * 0.5f, totalWidth, totalHeight);

            for (int i = 0; i < shots; ++i)
            {
                TankAmmoIcon ammoIcon = _ammoIconRecycler.ActivateObject();
                // Each icon is centred in its slot; in the example above, the x offsets from the
                // row's left edge are 12.5, 37.5, 62.5 and 87.5.
                Vector2 localPosition = new Vector2(totalIconBounds.x + iconSizeDelta.x * (i + 0.5f), totalIconBounds.y + totalHeight * 0.5f);
                ammoIcon.Configure(weapon, i, rectTransform, localPosition, iconSizeDelta);
            }
        }
    }
}

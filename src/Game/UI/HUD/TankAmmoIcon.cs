/*
 * One ammo icon placed by the ammo display for a single shot slot of one weapon. Configure binds
 * it to a weapon and a slot index and sizes it. Each frame, UpdateDisplay reads the weapon's
 * magazine and progress values and derives two fill amounts from them. The active fill shows a
 * ready shot, and the reloading fill shows reload progress for slots that are not ready.
 */
using Game.TankComponents;
using UnityEngine;
using UnityEngine.UI;
using Utilities.Recycling;

namespace Game.UI.HUD
{
    public class TankAmmoIcon : RecycleableMonoBehaviour<TankAmmoIcon>
    {
        public Image disabledIcon;
        public Image activeIcon;
        public Image reloadingIcon;

        public RectTransform rectTransform { get; protected set; }
        public Weapon weapon { get; protected set; }
        public int index { get; protected set; }

        protected void Awake()
        {
            this.rectTransform = GetComponent<RectTransform>();
        }

        public void Configure(Weapon weapon, int index, RectTransform parent, Vector2 localPosition, Vector2 sizeDelta)
        {
            this.weapon = weapon;
            this.index = index;

            // The icon is placed in the display's local space and its scale is reset to one, so
            // the size passed in is the size it shows at.
            rectTransform.SetParent(parent);
            rectTransform.localPosition = localPosition;
            rectTransform.localScale = Vector3.one;
            rectTransform.sizeDelta = sizeDelta;
        }

        public void UpdateDisplay()
        {
            int shotIndex;
            bool ready;

            if (weapon.settings.shotsPerMagazine > 0)
            {
                // With 6 shots per magazine, 3 remaining and shotNumber 1, shotIndex is 6 - 3 - 1
                // = 2.
                shotIndex = weapon.settings.shotsPerMagazine - weapon.shotsRemaining - weapon.shotNumber;

                if (weapon.settings.fireType == WeaponFireType.Single)
                {
                    // For single fire the lowest slots are ready: with 2 shots remaining, slots 0
                    // and 1 are ready and slots 2 and up are not.
                    ready = index < weapon.shotsRemaining;
                }
                else
                {
                    // For other fire types, slots from shotIndex upward are ready; in the example
                    // above, slots 2 to 5 are ready.
                    ready = index >= shotIndex;
                }
            }
            else
            {
                shotIndex = 0;
                // Without a magazine, the single slot is ready only once shot progress reaches 1.
                ready = weapon.normalizedShotProgress >= 1.0f;
            }

            float reloadingFillAmount;

            if (!ready)
            {
                if (weapon.settings.usePartialReload)
                {
                    // With partial reload only the slot at the shotsRemaining index shows
                    // progress; with 4 shots and 2 remaining, slot 2 fills and slot 3 stays empty.
                    if (index == weapon.shotsRemaining)
                    {
                        reloadingFillAmount = weapon.normalizedReloadProgress;
                    }
                    else
                    {
                        reloadingFillAmount = 0.0f;
                    }
                }
                else
                {
                    // Without partial reload, every slot that is not ready shows the same reload
                    // progress.
                    reloadingFillAmount = weapon.normalizedReloadProgress;
                }
            }
            else
            {
                reloadingFillAmount = 0.0f;
            }

            float activeFillAmount;

            // Single fire and magazine-less weapons show only full or empty; other magazine
            // weapons can show one partly filled slot.
            if (weapon.settings.fireType == WeaponFireType.Single)
            {
                activeFillAmount = ready ? 1.0f : 0.0f;
            }
            else if (weapon.settings.shotsPerMagazine > 0)
            {
                if (!ready)
                {
                    activeFillAmount = 0.0f;
                }
                else if (index < shotIndex + weapon.shotNumber)
                {
                   // Ready slots below shotIndex + shotNumber are full; with shotIndex 2 and
                   // shotNumber 1, only slot 2 is.
                   activeFillAmount = 1.0f;
                }
                else if (index == shotIndex + weapon.shotNumber)
                {
                    // The slot at exactly shotIndex + shotNumber, slot 3 in the example, fills
                    // with shot progress, and the ready slots above it stay empty.
                    activeFillAmount = weapon.normalizedShotProgress;
                }
                else
                {
                    activeFillAmount = 0.0f;
                }
            }
            else
            {
                activeFillAmount = ready ? 1.0f : 0.0f;
            }

            activeIcon.fillAmount = activeFillAmount;
            reloadingIcon.fillAmount = reloadingFillAmount;
        }
    }
}

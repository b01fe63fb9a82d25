/*
 * Shows one tank as a recyclable entry in a tank list. Refresh reads the tank's upgrade progress
 * and sets the icon, the background by rarity and ownership, the selected marker, the upgrade
 * pips, the progress bar and whether the button can be clicked. Initialize must give it its list,
 * and Refresh must give it a tank, before OnClicked can pass a click back to the list.
 */
using Game.TankComponents.Progression;
using Game.TankComponents.Settings;
using Game.UI.Tutorial;
using Utilities.Recycling;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    public class TankListTank : RecycleableMonoBehaviour<TankListTank>
    {
        [Header("Elements")]
        public Image tankIcon;
        public Image background;
        public Sprite lockedSprite;
        public Sprite commonSprite;
        public Sprite uncommonSprite;
        public Sprite rareSprite;
        public GameObject lockedItems;
        public GameObject unlockedItems;
        public GameObject usedIcon;
        public Image[] upgradeLevelImages;
        public TankNextUpgradeProgressBar progressBar;

        [Header("Scale Animation")]
        public Color upgradedColor;
        public Color unupgradedColor;
        
        [Header("Tutorial")]
        public Rect tutorialDimCutoutRect;

        protected TankList _list;
        protected Tank _tank;
        protected Button _button;

        protected void Awake()
        {
            // Refresh sets this button's interactable state, so Awake must run before the first
            // Refresh.
            _button = GetComponent<Button>();
        }

        protected void OnDestroy()
        {
        }

        public void Initialize(TankList list)
        {
            _list = list;
        }

        public void Refresh(Tank tank)
        {
            _tank = tank;

            TankUpgradeProgress progress = SocialUserTankUpgradeProgressCollection.progressionCollection[tank];
            bool owned = progress.owned;

            lockedItems.SetActive(!owned);
            unlockedItems.SetActive(owned);

            tankIcon.sprite = tank.tankImage;
            
            // Any rarity other than Common or Uncommon falls to the default case and uses
            // rareSprite when owned.
            switch (tank.rarity)
            {
                default: 
                    background.sprite = owned ? rareSprite : lockedSprite;
                    break;
                
                case TankRarity.Common: 
                    background.sprite = owned ? commonSprite : lockedSprite;
                    break;
                
                case TankRarity.Uncommon: 
                    background.sprite = owned ? uncommonSprite : lockedSprite;
                    break;
            }

            usedIcon.gameObject.SetActive(_tank == Tank.selectedSettings);

            for (int i = 0; i < upgradeLevelImages.Length; i++)
            {
                // Pips fill from the left. For example, with upgradeLevel 2 and four images,
                // indices 0 and 1 get upgradedColor and indices 2 and 3 get unupgradedColor.
                upgradeLevelImages[i].color = (progress.upgradeLevel > i ? upgradedColor : unupgradedColor);
            }

            progressBar.UpdateProgress(progress);

            _button.interactable = progress.owned;
        }

        public void OnClicked()
        {
            // Ownership is read again at click time rather than taken from the state Refresh saw.
            if (!SocialUserTankUpgradeProgressCollection.progressionCollection[_tank].owned) return;
            
            _list.OnTankClicked(_tank);
            
            // The tutorial advances only after a click on an owned tank.
            Tutorial.Tutorial.AdvanceInstanceMessage();
        }

        protected void OnDrawGizmos()
        {
            // Places the gizmo at the object's position and scale, with rotation ignored, so the
            // cutout rect is drawn in that space.
            Gizmos.matrix = Matrix4x4.TRS(transform.position, Quaternion.identity, transform.lossyScale);
            
            Gizmos.DrawWireCube(tutorialDimCutoutRect.center, tutorialDimCutoutRect.size);
        }
    }
}

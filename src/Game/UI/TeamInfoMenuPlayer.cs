/*
 * One roster slot. A real player turns the avatar on, passes it the player and the local-player
 * flag, and sets the player background sprite. A null reference hides the avatar and sets the
 * empty background sprite. Each write happens only when the current state differs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class TeamInfoMenuPlayer : MonoBehaviour
    {
        // ui
        public Image background;
        public TankPlayer player;
        public Sprite backgroundNullSprite;
        public Sprite backgroundPlayerSprite;

        public void UpdatePlayer(Game.TankPlayer.TankPlayerReference player, bool localPlayer)
        {
            if (player.isNullReference == false)
            {
                if (this.player.gameObject.activeSelf == false)
                {
                    this.player.gameObject.SetActive(true);
                }

                this.player.UpdatePlayer(player, localPlayer);

                if (background.sprite != backgroundPlayerSprite)
                {
                    background.sprite = backgroundPlayerSprite;
                }
            }
            else
            {
                if (this.player.gameObject.activeSelf == true)
                {
                    this.player.gameObject.SetActive(false);
                }

                if (background.sprite != backgroundNullSprite)
                {
                    background.sprite = backgroundNullSprite;
                }
            }
        }
    }
}

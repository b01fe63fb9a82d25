/*
 * Shows up to three player buttons in a vertical column, listing the local player's teammates
 * without the local player and marking the one being spectated. Awake hides the list, and Start
 * builds and initializes the buttons. UpdatePlayers then walks the team list alongside the
 * buttons, skipping the local player's own entry. Show and Hide only toggle the object.
 */
using Game.TankComponents;
using TMPro;
using UnityEngine;

namespace Game.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class SpawnMenuPlayerList : MonoBehaviour
    {
        public SpawnMenu spawnMenu;
        public SpawnMenuPlayerButton playerButtonPrefab;

        protected SpawnMenuPlayerButton[] _playerButtons;

        protected void Awake()
        {
            // Hidden from the start, so Start runs only after Show first activates the object, and
            // _playerButtons stays null until then.
            gameObject.SetActive(false);
        }

        protected void Start()
        {
            // Builds three button copies from the prefab, stacked vertically inside this
            // RectTransform, and keeps them in order.
            _playerButtons = global::UI.LayoutHelper.LayoutElementsInParentVertical
                <SpawnMenuPlayerButton>(playerButtonPrefab, GetComponent<RectTransform>(),
                    3, false);

            for (int i = 0; i < _playerButtons.Length; i++)
                _playerButtons[i].Initialize(this);
        }

        public void UpdatePlayers(Game.TankPlayer player, TankPlayerTeam.TankPlayerTeamPlayersList players)
        {
            // Index into the team list, moving separately from the button index because the local
            // player's entry is skipped.
            int playerInlistTraverser = 0;
            for (int i = 0; i < _playerButtons.Length; i++)
            {
                // Skips the local player. With the list [A, local, B], button 0 shows A and button
                // 1 steps past the local entry to show B.
                if (players[playerInlistTraverser] == player)
                    playerInlistTraverser++;

                // hide button if we are out of players
                bool active = playerInlistTraverser < players.Count;
                // Changes the active state only when it differs.
                if (_playerButtons[i].gameObject.activeSelf != active)
                    _playerButtons[i].gameObject.SetActive(active);

                // if this button is enable display things
                if (active)
                {
                    // get player reference
                    Game.TankPlayer.TankPlayerReference playerReference = players[playerInlistTraverser];

                    // determine if this button is spectating
                    bool isSpectating = player.currentSpectateTarget != null && player.currentSpectateTarget.id != null &&
                                        playerReference.playerId == player.currentSpectateTarget.id.index;

                    // update the player
                    _playerButtons[i].UpdatePlayer(playerReference, playerInlistTraverser, isSpectating);
                    // Passed to UpdatePlayer before this step, so the button gets the player's
                    // index in the team list rather than its own index.
                    playerInlistTraverser++;
                }
            }
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void OnPlayerButtonClicked(int index)
        {
        }
    }
}

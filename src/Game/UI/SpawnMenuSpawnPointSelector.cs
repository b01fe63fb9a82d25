/*
 * Lets a dead player choose where to respawn by picking a teammate to spectate. UpdateSelector is
 * called each frame from SpawnMenu: it counts teammates (other than the local player) who can be
 * spectated, lays out one image per teammate, and shows the selected teammate's name. When there
 * are no such teammates, a random spawn point button replaces the name. The next, previous and
 * random buttons disable themselves on click, and OnPlayerSpectateTargetChanged re-enables them
 * once the spectate target actually changes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Game.UI
{
    public class SpawnMenuSpawnPointSelector : MonoBehaviour
    {
        // UI
        public SpawnMenuSpawnPointSelectorPlayer[] playerImages;
        public Button nextPlayerButton;
        public Button previousPlayerButton;
        public TextMeshProUGUI playerNameText;
        public float playerSpacing;
        public GameObject playerSelectionArea;
        public Button randomSpawnPointButton;

        // data refs
        protected Game.TankPlayer _player;

        public void SetPlayer(Game.TankPlayer player)
        {
            _player = player;
        }

        public void UpdateSelector()
        {
            if (_player == null)
            {
                return;
            }

            TankPlayerTeam.TankPlayerTeamPlayersList players = _player.team.players;

            int count = 0;

            for (int i = 0; i < players.Count; i++)
            {
                if (players[i].canBeSpectated == true && players[i] != _player)
                {
                    count++;
                }
            }

            // Arrows appear only with two or more teammates to choose between; with none, the
            // random spawn point button takes over.
            bool playerSelectionActive = count > 1;
            bool randomSpawnPointActive = count == 0;

            if (playerSelectionActive != playerSelectionArea.activeSelf)
            {
                playerSelectionArea.SetActive(playerSelectionActive);

                if (playerSelectionActive == true)
                {
                    nextPlayerButton.interactable = true;
                    previousPlayerButton.interactable = true;
                }
            }

            if (randomSpawnPointActive != randomSpawnPointButton.gameObject.activeSelf)
            {
                randomSpawnPointButton.gameObject.SetActive(randomSpawnPointActive);

                // Teammates have just become available, so the player is moved straight onto the
                // best target.
                if (randomSpawnPointActive == false)
                {
                    _player.SpectateBestTarget();
                }
                else
                {
                    randomSpawnPointButton.interactable = true;
                }
            }

            if (randomSpawnPointActive == playerNameText.gameObject.activeSelf)
            {
                playerNameText.gameObject.SetActive(!randomSpawnPointActive);
            }

            if (randomSpawnPointActive == true)
            {
                return;
            }

            // x of the leftmost image, which centres the row on 0: for 3 teammates with spacing
            // 100 this is -100, giving positions -100, 0 and 100.
            float halfWidth = (count - 1) * playerSpacing * -0.5f;
            int activePlayerCount = 0;

            for (int i = 0; i < players.Count; i++)
            {
                Game.TankPlayer.TankPlayerReference player = players[i];

                if (player.canBeSpectated == true && player != _player)
                {
                    if (playerImages[activePlayerCount].gameObject.activeSelf == false)
                    {
                        playerImages[activePlayerCount].gameObject.SetActive(true);
                    }

                    // Matched by comparing the spectate target's id index with the teammate's
                    // playerId.
                    bool selected = _player.currentSpectateTarget != null && _player.currentSpectateTarget.id.index == player.playerId;
                    playerImages[activePlayerCount].rectTransform.localPosition = new Vector3(halfWidth + activePlayerCount * playerSpacing, 0f, 0f);
                    playerImages[activePlayerCount].UpdateSelected(selected);

                    if (selected == true)
                    {
                        string text = player.name;

                        if (playerNameText.text != text)
                        {
                            playerNameText.text = text;
                        }
                    }

                    activePlayerCount++;
                }
            }

            // Hides image slots left over from when there were more teammates.
            for (int i = activePlayerCount; i < playerImages.Length; i++)
            {
                if (playerImages[i].gameObject.activeSelf == true)
                {
                    playerImages[i].gameObject.SetActive(false);
                }
            }
        }

        public void OnPlayerSpectateTargetChanged()
        {
            nextPlayerButton.interactable = true;
            previousPlayerButton.interactable = true;
            randomSpawnPointButton.interactable = true;
        }

        /// <summary>
        /// Searches forward, wrapping around, for the next spectatable player after the current
        /// selection. With 4 players and index 2 selected it checks 3, 0, 1 and then 2; with
        /// nothing selected (-1) it starts at 0.
        /// </summary>
        public void OnNextPlayerButtonClicked()
        {
            nextPlayerButton.interactable = false;
            previousPlayerButton.interactable = false;

            TankPlayerTeam.TankPlayerTeamPlayersList players = _player.team.players;

            // With one player or fewer there is no one else to switch to, and the buttons stay
            // disabled.
            if (players.Count <= 1)
            {
                return;
            }

            int selectedIndex = GetSelectedPlayerIndex(players);

            for (int i = 1; i <= players.Count; i++)
            {
                int index = selectedIndex + i;

                if (index >= players.Count)
                {
                    index -= players.Count;
                }

                Game.TankPlayer.TankPlayerReference target = players[index];

                if (target.canBeSpectated == true)
                {
                    _player.SpectatePlayer(target);
                    return;
                }
            }
        }

        /// <summary>
        /// Mirror of the forward search: with 4 players and index 0 selected it checks 3, 2, 1 and
        /// then 0.
        /// </summary>
        public void OnPreviousPlayerButtonClicked()
        {
            nextPlayerButton.interactable = false;
            previousPlayerButton.interactable = false;

            TankPlayerTeam.TankPlayerTeamPlayersList players = _player.team.players;

            if (players.Count <= 1)
            {
                return;
            }

            int selectedIndex = GetSelectedPlayerIndex(players);

            // With nothing selected, the backward search starts at the last slot.
            if (selectedIndex < 0)
            {
                selectedIndex = players.Count;
            }

            for (int i = 1; i <= players.Count; i++)
            {
                int index = selectedIndex - i;

                if (index < 0)
                {
                    index += players.Count;
                }

                Game.TankPlayer.TankPlayerReference target = players[index];

                if (target.canBeSpectated == true)
                {
                    _player.SpectatePlayer(target);
                    return;
                }
            }
        }

        /// <summary>
        /// The button stays disabled until OnPlayerSpectateTargetChanged or UpdateSelector makes it
        /// interactable again.
        /// </summary>
        public void OnSpectateRandomSpawnPointButtonClicked()
        {
            randomSpawnPointButton.interactable = false;

            _player.SpectateRandomSpawnPoint();
        }

        /// <summary>
        /// Returns the list index of the player currently being spectated, or -1 when there is no
        /// target, the target has no id, or no list entry has that id.
        /// </summary>
        protected int GetSelectedPlayerIndex(TankPlayerTeam.TankPlayerTeamPlayersList players)
        {
            if (_player.currentSpectateTarget == null || _player.currentSpectateTarget.id == null)
            {
                return -1;
            }

            for (int i = 0; i < players.Count; i++)
            {
                if (players[i] == (Game.TankPlayer)null)
                {
                    continue;
                }

                if (_player.currentSpectateTarget.id.index == players[i].playerId)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}

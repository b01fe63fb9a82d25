/*
 * Shows one team's roster with a join button and keeps it current every frame while a controller
 * exists. SetTeam tells the player to stop viewing the previous team and start viewing the new
 * one, shows or hides the panel according to whether the new team is null, resets the join button
 * and refreshes. The join button appears only for a non-null team that is not full and is not the
 * player's own team.
 */
using UnityEngine;
using UnityEngine.UI;
using UI;
using TMPro;

namespace Game.UI
{
    public class TeamInfoMenu : MonoBehaviour
    {
        // ui
        public SingleClickButton joinButton;
        public TeamInfoMenuPlayer[] players;

        // data
        public TankPlayerTeam.TankPlayerTeamReference team { get; protected set; }

        // data refs
        protected TankPlayerController _controller;

        protected void Awake()
        {
            TankPlayerController.onControllerAdded += OnControllerAdded;
            TankPlayerController.onControllerRemoved += OnControllerRemoved;
            team = TankPlayerTeam.TankPlayerTeamReference.nullReference;
            gameObject.SetActive(false);
        }

        protected void OnDestroy()
        {
            TankPlayerController.onControllerAdded -= OnControllerAdded;
            TankPlayerController.onControllerRemoved -= OnControllerRemoved;
        }

        protected void Update()
        {
            if (_controller == null)
            {
                return;
            }

            Refresh();
        }

        public void SetTeam(TankPlayerTeam.TankPlayerTeamReference team)
        {
            // Setting the same team again does nothing, so StartViewingTeam is not repeated for
            // one team.
            if (this.team == team)
            {
                return;
            }

            // The old team is released before the field is overwritten, which keeps each
            // StartViewingTeam paired with a StopViewingTeam.
            if (this.team.isNullReference == false)
            {
                _controller.player.StopViewingTeam(this.team);
            }

            this.team = team;

            if (team.isNullReference == true)
            {
                if (gameObject.activeSelf == true)
                {
                    gameObject.SetActive(false);
                }
            }
            else
            {
                if (gameObject.activeSelf == false)
                {
                    gameObject.SetActive(true);
                }

                _controller.player.StartViewingTeam(team);
            }

            // Resets the button's clicked flag so the join button can be used for the new team.
            joinButton.hasBeenClicked = false;
            Refresh();
        }

        public void Refresh()
        {
            TankPlayerTeam.TankPlayerTeamPlayersList teamPlayers = team.players;

            for (int i = 0; i < players.Length; i++)
            {
                // Slot i gets the list entry at i; TeamInfoMenuPlayer shows an empty background
                // for a null reference.
                Game.TankPlayer.TankPlayerReference teamPlayer = teamPlayers[i];
                players[i].UpdatePlayer(teamPlayer, teamPlayer == _controller.player);
            }

            bool joinActive = team.isNullReference == false && team.full == false && _controller.player.team != team;

            if (joinButton.gameObject.activeSelf != joinActive)
            {
                joinButton.gameObject.SetActive(joinActive);
            }
        }

        public void JoinTeam()
        {
            _controller.player.JoinTeam(team);
        }

        protected void OnControllerAdded(TankPlayerController controller)
        {
            _controller = controller;
        }

        protected void OnControllerRemoved(TankPlayerController controller)
        {
            _controller = null;
        }
    }
}

/*
 * Shows the player's team name and icon and fills the teammate slots in list order. The name and
 * icon change only when the player moves to a non-null team. Slots beyond the number of players
 * are hidden: with 3 players and 4 slots, slots 0 to 2 show players and slot 3 is hidden.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    public class SpawnMenuTeamArea : MonoBehaviour
    {
        // UI
        public TankPlayer[] teammates;
        public TextMeshProUGUI teamName;
        public Image teamIcon;

        protected TankPlayerTeam.TankPlayerTeamReference _team;

        protected void Awake()
        {
            // Starting from the null reference makes the first real team differ from the cache, so
            // its name and icon are written.
            _team = TankPlayerTeam.TankPlayerTeamReference.nullReference;
        }

        public void UpdateTeam(Game.TankPlayer player)
        {
            TankPlayerTeam.TankPlayerTeamPlayersList players = player.team.players;

            if (_team != player.team)
            {
                // A null team is not cached, so the previous team's name and icon stay visible.
                if (player.team.isNull == false)
                {
                    _team = player.team;
                    teamName.text = _team.name;
                    teamIcon.sprite = _team.icon;
                }
            }

            int count = 0;

            for (int i = 0; i < teammates.Length; i++)
            {
                bool active = count < players.Count;

                if (teammates[i].gameObject.activeSelf != active)
                {
                    teammates[i].gameObject.SetActive(active);
                }

                if (active == true)
                {
                    Game.TankPlayer.TankPlayerReference teammate = players[count];
                    // The second argument marks the slot that holds the local player.
                    teammates[i].UpdatePlayer(teammate, teammate == player);
                    count++;
                }
            }
        }
    }
}

/*
 * A horizontal row of player avatars for one team. Awake asks LayoutHelper to lay out 4 elements
 * from playerPrefab inside this RectTransform. Refresh shows the first players of the team in
 * those elements and hides the rest: with 2 players, elements 0 and 1 are shown and 2 and 3 are
 * hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UI;

namespace Game.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class TeamInfoMenuPlayerList : UIBehaviour
    {
        public TankPlayer playerPrefab;

        // data
        protected TankPlayer[] _displayPlayers;

        protected override void Awake()
        {
            base.Awake();
            _displayPlayers = LayoutHelper.LayoutElementsInParentHorizontal(playerPrefab, GetComponent<RectTransform>(), 4, false);
        }

        public void Refresh(Game.TankPlayer player, TankPlayerTeam.TankPlayerTeamReference team)
        {
            TankPlayerTeam.TankPlayerTeamPlayersList teamPlayers = team.players;

            for (int i = 0; i < _displayPlayers.Length; i++)
            {
                if (i >= teamPlayers.Count)
                {
                    _displayPlayers[i].gameObject.SetActive(false);
                }
                else
                {
                    _displayPlayers[i].gameObject.SetActive(true);
                    // The second argument marks the element holding the given player, which is
                    // passed in as player.
                    _displayPlayers[i].UpdatePlayer(teamPlayers[i], teamPlayers[i] == player);
                }
            }
        }
    }
}

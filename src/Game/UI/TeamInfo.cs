/*
 * Shows a team's name, icon and members. UpdateTeam copies the name and icon only when given a
 * different, non-null team. It then activates one teammate widget per player and updates each one,
 * flagging the local player.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Game;

namespace Game.UI
{
	public class TeamInfo : MonoBehaviour
	{
		public TankPlayer[] teammates;
		public TextMeshProUGUI teamName;
		public Image teamIcon;

		protected TankPlayerTeam.TankPlayerTeamReference _team;

		protected void Awake()
		{
			_team = TankPlayerTeam.TankPlayerTeamReference.nullReference;
		}

		public void UpdateTeam(Game.TankPlayer localPlayer, TankPlayerTeam.TankPlayerTeamReference team)
		{
			if (_team != team && !team.isNull)
			{
				_team = team;
				teamName.text = _team.name;
				teamIcon.sprite = _team.icon;
			}

			TankPlayerTeam.TankPlayerTeamPlayersList players = team.players;

			for (int i = 0; i < teammates.Length; i++)
			{
				// Widgets beyond the player count are hidden: with 4 widgets and 2 players,
				// widgets 2 and 3 are turned off.
				bool shouldBeActive = i < players.Count;
				if (teammates[i].gameObject.activeSelf != shouldBeActive)
				{
					teammates[i].gameObject.SetActive(shouldBeActive);
				}

				if (shouldBeActive)
				{
					Game.TankPlayer.TankPlayerReference teamPlayer = players[i];
					teammates[i].UpdatePlayer(teamPlayer, teamPlayer == localPlayer);
				}
			}
		}
	}
}

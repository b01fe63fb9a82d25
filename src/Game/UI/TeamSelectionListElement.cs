/*
 * List element for one team. Refresh updates its TeamInfo with the list's controller player and
 * shows the join button only when the team isn't the player's, isn't full and isn't locked.
 * Joining passes this element's item to the list's JoinTeam, which ignores repeats while a join is
 * pending.
 */
using UnityEngine;

namespace Game.UI
{
	public class TeamSelectionListElement : global::UI.ScrollListElement<TankPlayerTeam.TankPlayerTeamReference>
	{
		public TeamInfo info;
		public Transform joinButton;

		protected TeamSelectionList _teamSelectionList;

		public override void Initialize(global::UI.ScrollList<TankPlayerTeam.TankPlayerTeamReference> parent)
		{
			base.Initialize(parent);

			_teamSelectionList = (TeamSelectionList)_list;
		}

		public override void Refresh(int listIndex)
		{
			base.Refresh(listIndex);

			TankPlayerTeam.TankPlayerTeamReference team = item;
			info.UpdateTeam(_teamSelectionList.controller.player, team);

			// Update join button visiblity
			bool joinButtonShouldBeActive = (_teamSelectionList.controller.player.team != team &&
											!team.full &&
											!team.locked);
			if (joinButtonShouldBeActive != joinButton.gameObject.activeSelf)
			{
				joinButton.gameObject.SetActive(joinButtonShouldBeActive);
			}
		}

		public void JoinTeam()
		{
			_teamSelectionList.JoinTeam(_list.items[_index]);
		}
	}
}

/*
 * Fills one leaderboard row with its display name, then gives each user slot the entry at the same
 * index; a null entry hides its slot.
 */
using TMPro;
using UnityEngine;
using UI;

namespace Social.UI
{
	public class LeaderboardListLeaderboard : ScrollListElement<Leaderboard>
	{
		public TextMeshProUGUI nameText;
		public LeaderboardListUser[] users;

		public override void Refresh(int listIndex)
		{
			base.Refresh(listIndex);

			var leaderboard = this.item;

			nameText.text = leaderboard.settings.displayName.text;

			for (int i = 0; i < users.Length; i++)
			{
				users[i].UpdateUser(leaderboard[i]);
			}
		}
	}
}

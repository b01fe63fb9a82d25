/*
 * Scroll list showing Leaderboard.leaderboards, redrawn whenever the leaderboards refresh; the
 * handler is removed on destroy.
 */
using UnityEngine;

using UI;

namespace Social.UI
{
	public class LeaderboardList:ScrollList<Leaderboard>
	{
		protected override void Awake()
		{
			_items = Leaderboard.leaderboards;

			Leaderboard.onLeaderboardsRefreshed += Refresh;

			base.Awake();
		}

		protected void OnDestroy()
		{
			Leaderboard.onLeaderboardsRefreshed -= Refresh;
		}
	}
}

/*
 * Asks for the leaderboards to refresh whenever a tab change leaves this tab button as the
 * selected one.
 */
using Social;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.Analytics;
using TMPro;

namespace Game.UI
{
	public class LeaderboardTabButton : MenuTabButton
	{
		// Methods
		public override void OnTabSelected(MenuTab selectedTab) {
			base.OnTabSelected(selectedTab);
			if (this.selected) {
				Leaderboard.RefreshLeaderboards();
			}
		}
	}
}
